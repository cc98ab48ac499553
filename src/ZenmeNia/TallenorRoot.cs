using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game;
using TabTale;
using TabTale.Publishing;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// The game's context. GetInstance gives one shared instance per type, made on first use by its
    /// parameterless constructor; an interface or abstract type stands for the one concrete class
    /// in the loaded assemblies that implements it. A new instance gets its [Inject] properties and
    /// fields filled (made the same way) and then its [PostConstruct] methods run. A constructor
    /// may itself ask for other instances.
    /// </summary>
    public class TallenorRoot
    {
        private static readonly Dictionary<Type, object> s_Instances = new Dictionary<Type, object>();
        private static readonly HashSet<Type> s_Creating = new HashSet<Type>();

        /// <summary>
        /// Called once by the host at start-up, as Unity would from the first scene: makes the
        /// services that must answer before anything injects them, the game data and the main
        /// controller (kept across scenes), then enters the Map scene.
        /// </summary>
        public static TallenorMainController Boot()
        {
            if (TallenorMainController.Instance != null)
            {
                return TallenorMainController.Instance;
            }

            GetInstance<IRewardedAds>();
            GetInstance<IBillingService>();
            GetInstance<IBackButtonService>();
            GetInstance<GameGlobalData>();

            GameObject tObject = new GameObject("TallenorMainController");
            UnityEngine.Object.DontDestroyOnLoad(tObject);
            TallenorMainController tMain = tObject.AddComponent<TallenorMainController>();
            TallenorMainController.EnterScene(TallenorSceneID.Map);
            return tMain;
        }

        /// <summary>
        /// For tests: forgets every instance and the main controller's state.
        /// </summary>
        public static void Reset()
        {
            s_Instances.Clear();
            s_Creating.Clear();
            TallenorMainController.ResetStatics();
            TallenorGlobalData.m_GamePlayIsStarted = false;
        }

        /// <summary>
        /// For tests: makes instance the one given for T.
        /// </summary>
        public static void Bind<T>(T instance)
        {
            s_Instances[typeof(T)] = instance;
        }

        /// <summary>
        /// name is not used: there is one instance per type.
        /// </summary>
        public static T GetInstance<T>(object name = null)
        {
            return (T)GetInstance(typeof(T));
        }

        public static object GetInstance(Type type)
        {
            object tInstance;
            if (s_Instances.TryGetValue(type, out tInstance))
            {
                return tInstance;
            }

            if (type.IsInterface || type.IsAbstract)
            {
                tInstance = GetInstance(FindImplementation(type));
                s_Instances[type] = tInstance;
                return tInstance;
            }

            if (!s_Creating.Add(type))
            {
                throw new InvalidOperationException("TallenorRoot: " + type + " is asked for while it is being made");
            }
            try
            {
                tInstance = Activator.CreateInstance(type, true);
            }
            finally
            {
                s_Creating.Remove(type);
            }
            // Kept before injecting, so instances that inject each other get the same objects.
            s_Instances[type] = tInstance;
            Inject(tInstance);
            return tInstance;
        }

        /// <summary>
        /// Fills the [Inject] properties and fields of target and runs its [PostConstruct] methods.
        /// </summary>
        public static void Inject(object target)
        {
            const BindingFlags tFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (PropertyInfo tProperty in t.GetProperties(tFlags | BindingFlags.DeclaredOnly))
                {
                    if (tProperty.CanWrite && tProperty.IsDefined(typeof(InjectAttribute), true))
                    {
                        tProperty.SetValue(target, GetInstance(tProperty.PropertyType));
                    }
                }
                foreach (FieldInfo tField in t.GetFields(tFlags | BindingFlags.DeclaredOnly))
                {
                    if (tField.IsDefined(typeof(InjectAttribute), true))
                    {
                        tField.SetValue(target, GetInstance(tField.FieldType));
                    }
                }
            }
            foreach (MethodInfo tMethod in target.GetType().GetMethods(tFlags))
            {
                if (tMethod.IsDefined(typeof(PostConstructAttribute), true))
                {
                    tMethod.Invoke(target, null);
                }
            }
        }

        private static Type FindImplementation(Type type)
        {
            List<Type> tFound = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(TypesOf)
                .Where(t => !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && type.IsAssignableFrom(t)).ToList();
            if (tFound.Count != 1)
            {
                throw new InvalidOperationException("TallenorRoot: " + type + " has " + tFound.Count + " implementing classes, not one");
            }
            return tFound[0];
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
