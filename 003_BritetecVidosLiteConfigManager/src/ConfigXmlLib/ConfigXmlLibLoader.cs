/*
 * Builds and loads the generated configuration library. CreateLib writes the collection's C#
 * source into a temporary folder and compiles it against a referenced assembly. CreateLoadLib
 * loads an already built DLL from the bin directory and instantiates its ConfigXmlLib type. Both
 * fill a ConfigXmlLibBuildLoadContainer and report problems through AppendError into the shared
 * static Errors buffer.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public class ConfigXmlLibLoader
    {
        /// <summary>
        /// Shared by all calls and not cleared in this class, so messages from earlier builds or
        /// loads stay until other code resets it.
        /// </summary>
        public static StringBuilder Errors = new StringBuilder();

        public enum CreateLoadLibSenderEn
        {
            SrcBuilder,
            Compiler,
            ConfigXmlLibLoader,
            ConfigXmlCollection
        }
        public enum CreateLoadLibStatusEn
        {
            Start,
            Done
        }

        /// <summary>
        /// Returns false when the source file cannot be written or when compilation reports errors,
        /// and true otherwise. The source builder and compiler results stay in the container for
        /// the caller. A null container is replaced by a local one, so the caller then cannot see
        /// those results.
        /// </summary>
        public static bool CreateLib(ConfigXmlLibBuildLoadContainer configXmlLibBuildLoadContainer,
            ConfigXmlCollection configXmlCollection, string xmlPatch, string tmpConfigXmlPath,
            CollectionType collectionType, string referencedAssemblyPath)
        {
            if (configXmlLibBuildLoadContainer == null)
                configXmlLibBuildLoadContainer = new ConfigXmlLibBuildLoadContainer();

            // The prefix depends on whether the referenced assembly path ends in .dll and on the
            // collection type. The same prefix names the .cs file and is passed to the compiler.
            var libNameWithoutExtension = ConfigXmlTools.ComposeFileNamePrefix(
                referencedAssemblyPath.EndsWith(".dll"), collectionType);

            configXmlLibBuildLoadContainer.ConfigXmlLibPath = tmpConfigXmlPath;
            configXmlLibBuildLoadContainer.ConfigXmlLibFileName = libNameWithoutExtension + ".cs";


            configXmlLibBuildLoadContainer.ConfigXmlLibSrcBuilder = new ConfigXmlLibSrcBuilder(configXmlCollection.CsSrc,
                tmpConfigXmlPath, libNameWithoutExtension, null);
            if (!configXmlLibBuildLoadContainer.ConfigXmlLibSrcBuilder.CreateSource())
            {
                AppendError($"Error creating ConfigXmlLib.cs {configXmlLibBuildLoadContainer.ConfigXmlLibSrcBuilder.Errors.ToString()}");
                return false;
            }

            configXmlLibBuildLoadContainer.ConfigXmlLibSrcCompilerResults =
                ConfigXmlLibCompiler.Compile(
                    collectionType, 
                    tmpConfigXmlPath,
                    libNameWithoutExtension,
                    referencedAssemblyPath);
            // Only real errors count as a failed build; warnings alone do not.
            if (configXmlLibBuildLoadContainer.ConfigXmlLibSrcCompilerResults.Errors.HasErrors)
            {
                AppendError(
                    $"Error compile file {(tmpConfigXmlPath + "\\" + configXmlLibBuildLoadContainer.ConfigXmlLibFileName)}");

                foreach (CompilerError error in configXmlLibBuildLoadContainer.ConfigXmlLibSrcCompilerResults.Errors)
                    AppendError("Line number " + error.Line + ", Error Number: " +
                                error.ErrorNumber + ", '" + error.ErrorText);

                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns the container's library when it already has one; otherwise it tries to load the
        /// library. A type that is not found gives null with no message. Exceptions, such as a
        /// missing file or a type that does not implement IConfigXmlLib, are logged and also give
        /// null.
        /// </summary>
        public static IConfigXmlLib CreateLoadLib(ConfigXmlLibBuildLoadContainer configXmlLibBuildLoadContainer,
            ConfigXmlCollection configXmlCollection, string xmlPatch, CollectionType collectionType, bool debugMode)
        {
            if (configXmlLibBuildLoadContainer == null)
                configXmlLibBuildLoadContainer = new ConfigXmlLibBuildLoadContainer();


            var tmpConfigXmlPath = ConfigXmlTools.ComposeTmpConfigXmlPath(xmlPatch);

            var libNameWithoutExtension = "";
            libNameWithoutExtension = ConfigXmlTools.ComposeFileNamePrefix(
                MainStartup.m_library, collectionType);

            if (configXmlLibBuildLoadContainer.ConfigXmlLib == null)
                try
                {
                    var cxlAssemblyPath = "";
                    // The DLL is looked for in the bin directory under the prefix built from
                    // MainStartup.m_library and the collection type, so its name has to match the
                    // one the build step produced.
                    cxlAssemblyPath = Config.GetBinDirectory() + "\\" + libNameWithoutExtension + ".dll";

                    var assembly = Assembly.LoadFile(cxlAssemblyPath);
                    if (assembly != null)
                    {
                        // The type is looked up by its full name, so the generated source has to
                        // declare ConfigXmlLib in exactly this namespace.
                        var type = assembly.GetType("Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLib");
                        if (type != null)
                            configXmlLibBuildLoadContainer.ConfigXmlLib = (IConfigXmlLib)Activator.CreateInstance(type);
                    }
                }
                catch (Exception e)
                {
                    CmLog.Log(LoggingType.ERROR, "Loading Assembly failed: " + e.Message);
                    AppendError($"Loading Assembly failed: {e.Message}");
                }

            return configXmlLibBuildLoadContainer.ConfigXmlLib;
        }

        /// <summary>
        /// Errors are collected while the main window exists and reports that the app is
        /// starting, and printed in the headless --buildConfigLibs run; at other times the message
        /// is dropped.
        /// </summary>
        private static void AppendError(string msg)
        {
            if (GlobalState.Instance.MainWindow != null
                && GlobalState.Instance.MainWindow.AppStarting)
                Errors.Append(msg);
            else if (MainStartup.Options?.BuildConfigLibs == true)
                Console.WriteLine(msg);
        }

    }
}
