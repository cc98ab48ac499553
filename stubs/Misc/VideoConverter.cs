// Stands in for the ChampionTek device video encoder (tw.com.championtek.VideoConverter).
using System.IO;
using System.Reflection;
using UnityEngine;

namespace tw.com.championtek
{
    /// <summary>
    /// Encodes nothing: the "video" is a folder named like the file under
    /// Application.persistentDataPath (and folderName), holding each frame as NNNNN.png. When
    /// finished it calls the named method on the named object with that folder's path.
    /// </summary>
    public class VideoConverter : MonoBehaviour
    {
        private string m_ObjName;
        private string m_CallbackName;
        private string m_OutputPath;

        public void InitVars(string objName, string callbackName, string fileName, string folderName, int width, int height, int frameRate, bool flag, bool saveToCameraRoll)
        {
            m_ObjName = objName;
            m_CallbackName = callbackName;
            m_OutputPath = Path.Combine(Application.persistentDataPath, folderName, fileName);
            Directory.CreateDirectory(m_OutputPath);
        }

        public void ConvertImageToVideo(byte[] bytes, int index)
        {
            File.WriteAllBytes(Path.Combine(m_OutputPath, index.ToString("D5") + ".png"), bytes);
        }

        public void ConvertImagesFinished()
        {
            GameObject target = GameObject.Find(m_ObjName);
            if (target == null)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethod(m_CallbackName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
                method?.Invoke(behaviour, new object[] { m_OutputPath });
            }
        }
    }
}
