public enum DORVILINComponentWorld : byte
{
    Server = 1,
    Client = 2,
    Both = 3
}
