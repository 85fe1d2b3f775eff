using System;

namespace Assets.Platform.Common
{
    /// <summary>
    /// The Resources folder of a ScriptableSingleton asset, e.g. "Settings/" for Resources/Settings/T.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FilePathAttribute : Attribute
    {
        public string FilePath { get; private set; }

        public FilePathAttribute(string filePath)
        {
            FilePath = filePath;
        }
    }
}
