using System;
using System.Collections.Generic;
using System.IO;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// A ClassPath builder for a standard JDK
    /// </summary>
    public class ClassPathBuilder
    {
        /// <summary>
        /// Kept in insertion order. Build expands wildcards on every call, so matches reflect the
        /// disk at build time.
        /// </summary>
        private List<string> classpathElements = new List<string>();
        /// <summary>
        /// Constructor for the classpath builder for the JDK
        /// </summary>
        /// <param name="classpathelements">Starting element to add to the ClassPath</param>
        public ClassPathBuilder(params string[] classpathelements)
        {
            classpathElements.AddRange(classpathelements);
        }
        /// <summary>
        /// Add element to the ClassPath
        /// </summary>
        /// <param name="classpathelements">Elements to add to the ClassPath</param>
        public void Add(params string[] classpathelements)
        {
            classpathElements.AddRange(classpathelements);
        }
        /// <summary>
        /// Builds a ClassPath string
        /// </summary>
        public string Build()
        {
            string cp = String.Empty;

            foreach (string classpathElement in classpathElements.ToArray())
            {                
                // Any element containing '*' is expanded. Other elements are appended as given,
                // each preceded by the separator.
                if (classpathElement.Contains(WildCard.ToString()))
                {
                    cp += expandWildCardElement(classpathElement);
                } 
                else 
                {
                    cp += PathSeparator + classpathElement;
                }
            }
            // Every piece starts with a separator, so only the first one is stripped: "a","b"
            // builds ";a;b", then "a;b".
            if (cp.StartsWith(PathSeparator.ToString()))
            { 
                cp = cp.Substring(1);
            }
            return cp;
        }

        /// <summary>
        /// The char to expand in path
        /// </summary>
        public static readonly char WildCard = '*';
        /// <summary>
        /// The path separator character for the local system
        /// </summary>
        public static readonly char PathSeparator = (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX) ? ':' : ';';

        private string expandWildCardElement(string classpathElement)
        {
            string element = string.Empty;
            // An element without a folder, such as "*.jar", is looked up in the current folder.
            string dir = Path.GetDirectoryName(classpathElement) is { Length: > 0 } folder ? folder : ".";
            string filePattern = Path.GetFileName(classpathElement);
            string[] jarFiles = Directory.GetFiles(dir, filePattern, SearchOption.TopDirectoryOnly);
            foreach (string jarFile in jarFiles)
            {
                element += PathSeparator + jarFile;
            }
            return element;
        }
        
    }
}
