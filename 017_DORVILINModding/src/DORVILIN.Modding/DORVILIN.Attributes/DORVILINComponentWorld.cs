/// <summary>
/// Byte-sized world selector; Both's value 3 equals Server (1) ORed with Client (2).
/// </summary>
public enum DORVILINComponentWorld : byte
{
    None = 0,
    Server = 1,
    Client = 2,
    Both = 3
}
