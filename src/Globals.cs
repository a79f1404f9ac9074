using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using COMMON = TorraNor.COM;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// What every class of the plug-in shares: the host's unit engine, the crop table, and the way
    /// the host's objects are created by ProgId.
    /// </summary>
    class Globals
    {
        private const string BadCharacters = "\\/:*?\"<>|";
        private static Globals _instance = null;
        private static Dictionary<string, Type> _progIds = new Dictionary<string, Type>();
        private COMMON.UOM.ImpsUOMFactory _uom = null;
        private Crops _crops = new Crops();

        public static Globals Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Globals();
                return _instance;
            }
        }

        public COMMON.UOM.ImpsUOMFactory UOM
        {
            get
            {
                if (_uom == null)
                    _uom = (COMMON.UOM.ImpsUOMFactory)CreateObject("mpsUOMEngine.mpsUOMFactory");
                return _uom;
            }
        }

        public Crops Crops
        {
            get { return _crops; }
        }

        /// <summary>
        /// Creates the registered class of a ProgId. Where COM activation is not supported (Mono),
        /// the class is looked up by its ProgId attribute in the referenced and loaded assemblies.
        /// </summary>
        public Object CreateObject(String progId)
        {
            Type type = null;
            try
            {
                type = Type.GetTypeFromProgID(progId);
            }
            catch (NotImplementedException)
            {
            }
            lock (_progIds)
            {
                if (type == null && !_progIds.TryGetValue(progId, out type))
                {
                    List<Assembly> assemblies = new List<Assembly>();
                    foreach (AssemblyName name in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                        assemblies.Add(Assembly.Load(name));
                    assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                    foreach (Assembly assembly in assemblies)
                    {
                        if (assembly.IsDynamic) continue;
                        foreach (Type candidate in assembly.GetExportedTypes())
                        {
                            ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(candidate, typeof(ProgIdAttribute));
                            if (attribute != null && attribute.Value == progId)
                                type = candidate;
                        }
                        if (type != null) break;
                    }
                    _progIds[progId] = type;
                }
            }
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>
        /// Replaces each character that cannot stand in a file name or a key with '_'.
        /// </summary>
        public static String ReplaceBadCharacters(String text)
        {
            foreach (char c in BadCharacters)
                text = text.Replace(c, '_');
            return text;
        }
    }
}
