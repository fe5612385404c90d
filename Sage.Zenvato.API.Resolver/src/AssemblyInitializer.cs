/*
 * Public entry point: Initialize registers the INI-configured program folder with the assembly
 * resolver, and UnInitialize releases that resolver again.
 */
namespace Sage.Zenvato.API.Resolver
{
    public static class AssemblyInitializer
    {
        #region Static
        public static void Initialize()
        {
            AssemblyResolver.Attach(ZenvatoConfiguration.ProgramPath);
        }

        public static void UnInitialize()
        {
            AssemblyResolver.Release();
        }
        #endregion
    }
}
