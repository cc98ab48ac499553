// Stands in for TabTale SDK namespaces that the game only names in `using` directives.
// Each anchor type exists only so that `using X;` compiles; nothing in the game uses them.
namespace TabTale.Plugins.Ads { public static class NamespaceAnchor { } }
namespace TabTale.DDNA { public static class NamespaceAnchor { } }
namespace TabTale.Analytics.Permanent { public static class NamespaceAnchor { } }
namespace TabTale.IoC { public static class NamespaceAnchor { } }
namespace TabTale.Leanplum { public static class NamespaceAnchor { } }
namespace TabTale.Services.FullVersion.Unlocks { public static class NamespaceAnchor { } }
