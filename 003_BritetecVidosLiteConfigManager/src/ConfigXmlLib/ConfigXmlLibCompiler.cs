/*
 * Compiles <path>/<name>.cs into <path>/<name>.dll on disk. It references five framework
 * assemblies, the given assembly and, when the file is present beside that assembly, the shared
 * library. The CompilerResults are returned as they are, so the caller must check them for errors.
 */
using System.CodeDom.Compiler;
using System.IO;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Microsoft.CSharp;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    /// <summary>
    /// Compiles the source written by ConfigXmlLibSrcBuilder into &lt;name&gt;.dll beside it.
    /// </summary>
    public static class ConfigXmlLibCompiler
    {
        public static CompilerResults Compile(CollectionType collectionType, string path, string name, string referencedAssemblyPath)
        {
            var parameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = false,
                OutputAssembly = Path.Combine(path, name + ".dll"),
                WarningLevel = 0,
            };
            parameters.ReferencedAssemblies.AddRange(new[]
            {
                "System.dll", "System.Core.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "System.Xml.dll",
                referencedAssemblyPath,
            });
            // The hooks use the shared library's types through the program's base class.
            string shared = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(referencedAssemblyPath)), "Garnerex.DormeTra.ConfigManager.Shared.dll");
            // When the shared library file is missing, the reference is skipped and compilation
            // still runs.
            if (File.Exists(shared))
            {
                parameters.ReferencedAssemblies.Add(shared);
            }
            // The provider is disposed as soon as the results are returned.
            using (var provider = new CSharpCodeProvider())
            {
                return provider.CompileAssemblyFromFile(parameters, Path.Combine(path, name + ".cs"));
            }
        }
    }
}
