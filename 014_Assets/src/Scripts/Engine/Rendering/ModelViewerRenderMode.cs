/// <summary>Viewer render modes, in menu order (the menu blocks index 4 for wireframe).</summary>
public enum ModelViewerRenderMode { Default = 0, Albedo = 1, Normals = 2, Greyscale = 3, Wireframe = 4 }
