// Stand-in for UnityEngine.Resources: there are no resource files. Built-in resources are new
// blank assets of the asked type named after their path; FindObjectsOfTypeAll lists the scene's
// objects of a type, inactive ones too, in an array of that type as Unity gives it;
// UnloadUnusedAssets has nothing to unload and is done at once.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var resource = (T)Activator.CreateInstance(typeof(T), true);
            resource.name = path;
            return resource;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = EngineLoop.FindObjects(type, true).ToArray();
            var result = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return result;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
