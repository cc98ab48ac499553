// Stands in for namespaces of other packages that the scripts only name in a using directive; each holds an empty anchor type, since `using` needs the namespace to declare one (internal is enough).
namespace DG.Tweening { internal static class NamespaceAnchor { } }
namespace Zenject { internal static class NamespaceAnchor { } }
namespace TMPro { internal static class NamespaceAnchor { } }
namespace P31RestKit { internal static class NamespaceAnchor { } }
namespace UnityEngine.Networking { internal static class NamespaceAnchor { } }
namespace UnityEngine.Sprites { internal static class NamespaceAnchor { } }
namespace UnityEngine.UI.Extensions { internal static class NamespaceAnchor { } }
namespace SimpleUnityPopupViewsImplementation { internal static class NamespaceAnchor { } }
namespace SN { internal static class NamespaceAnchor { } }
namespace UITools { internal static class NamespaceAnchor { } }
