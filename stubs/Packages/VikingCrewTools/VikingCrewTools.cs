// Stand-in for VikingCrew Tools (VikingCrewTools.UI): the project imports the namespace and uses nothing from it; a marker type makes it exist.
namespace VikingCrewTools.UI { public static class NamespaceMarker { } }
