// Stands in for StrangeIoC namespaces that the scripts only name in a using directive; each holds an empty anchor type, since `using` needs the namespace to declare one (internal is enough).
namespace strange.extensions.context.api { internal static class NamespaceAnchor { } }
namespace strange.extensions.context.impl { internal static class NamespaceAnchor { } }
namespace strange.extensions.mediation.impl { internal static class NamespaceAnchor { } }
namespace strange.extensions.promise.impl { internal static class NamespaceAnchor { } }
namespace StrangeIoC.scripts.strange.extensions.pool.impl { internal static class NamespaceAnchor { } }
