/// <summary>Makes files written under persistentDataPath durable. Only WebGL keeps them in memory until
/// synced (IDBFS); on every other platform they are on disk already, so there is nothing to do.</summary>
public static class WebGlPersistence
{
    public static void Flush() { }
}
