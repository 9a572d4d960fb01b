namespace ZALTADOR.Client
{
    /// <summary>
    /// Context names of the client programs.
    /// </summary>
    static class Contexts
    {
        public const string Client = "client";
    }
}
