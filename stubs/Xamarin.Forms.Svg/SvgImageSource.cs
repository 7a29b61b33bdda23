// Stand-in for Xamarin.Forms.Svg's SvgImageSource: keeps the assemblies registered as holding SVG resources; drawing SVGs is the platform renderer's work.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms.Svg
{
    public class SvgImageSource
    {
        static readonly List<Assembly> s_assemblies = new List<Assembly>();

        /// <summary>
        /// Registers the assembly of the given type (the calling assembly when null) once.
        /// </summary>
        public static void RegisterAssembly(Type typeHavingResource = null)
        {
            var assembly = typeHavingResource?.Assembly ?? Assembly.GetCallingAssembly();
            lock (s_assemblies)
            {
                if (!s_assemblies.Contains(assembly))
                    s_assemblies.Add(assembly);
            }
        }
    }
}
