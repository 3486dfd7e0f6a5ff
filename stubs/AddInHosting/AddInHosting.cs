// Stand-in for the System.AddIn hosting API (System.AddIn.dll), which Mono does not ship. It keeps
// no add-in store, contracts or adapters: FindAddIns looks for add-in assemblies directly under
// <pipelineRoot>/AddIns/<name>/, and every add-in is created in this process. An AddInProcess
// stands for this process.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace System.AddIn.Hosting
{
    public enum AddInSecurityLevel
    {
        FullTrust
    }

    public static class AddInStore
    {
        /// <summary>
        /// A token for each public, creatable class of &lt;pipelineRoot&gt;/AddIns/*/*.dll that
        /// implements hostView. Assemblies that don't load are skipped.
        /// </summary>
        public static Collection<AddInToken> FindAddIns(Type hostView, string pipelineRoot, params string[] addInPaths)
        {
            Collection<AddInToken> tokens = new Collection<AddInToken>();
            string strAddIns = Path.Combine(pipelineRoot, "AddIns");
            if (!Directory.Exists(strAddIns))
                return tokens;

            foreach (string strFolder in Directory.GetDirectories(strAddIns))
            {
                foreach (string strFile in Directory.GetFiles(strFolder, "*.dll"))
                {
                    try
                    {
                        foreach (Type t in Assembly.LoadFrom(strFile).GetExportedTypes())
                        {
                            if (t.IsClass && !t.IsAbstract && hostView.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                                tokens.Add(new AddInToken(t));
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }
            return tokens;
        }
    }

    public class AddInToken
    {
        private Type tAddIn_;

        internal AddInToken(Type tAddIn)
        {
            tAddIn_ = tAddIn;
        }

        /// <summary>
        /// A new instance of the add-in, created in this process whatever process is given.
        /// </summary>
        public T Activate<T>(AddInProcess process, AddInSecurityLevel level)
        {
            return (T)Activator.CreateInstance(tAddIn_);
        }
    }

    public class AddInProcess
    {
        public AddInProcess()
        {
        }

        /// <summary>
        /// This process's id: the add-ins run here.
        /// </summary>
        public int ProcessId
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        public bool Start()
        {
            return true;
        }

        public bool Shutdown()
        {
            return true;
        }
    }
}
