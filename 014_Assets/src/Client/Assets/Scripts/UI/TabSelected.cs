// The hub's tabs; Projects and Project name the graph tab (the 3D projects graph) where card mode and the info box live.
public enum TabSelected
{
    Graph = 0,
    ProjectsGrid = 1,
    ServersList = 2,
    Profile = 3,
    Projects = Graph,
    Project = Graph,
}
