using UnityEngine;
using UnityEngine.UI;


public class AnimalItem : MonoBehaviour
{
    /// <summary>
    /// Public so Unity serializes both fields; nothing here assigns them.
    /// </summary>
    public Image HeaderImg;
    public ParticleSystem blowUpPar;

    #region Unity Functions

    // Start is called before the first frame update
    void Start()
    {
        
    }

    #endregion
}
