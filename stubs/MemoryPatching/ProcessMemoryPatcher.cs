// Stand-in for the obfuscator's hidden-string table, compiled into ZALTADOR.General.Validation.
// It decodes nothing and holds no text: every id gives an empty string, and the program sets
// Validator.Context itself.
namespace MemoryPatching
{
    internal static class ProcessMemoryPatcher
    {
        internal static string DecryptString(int id)
        {
            return "";
        }
    }
}
