/*
 * Finds .jpg and .png files anywhere under a folder and pairs each path with a label, taken either
 * from its parent folder's name or from the letters at the start of its file name. The paths can
 * also be turned into items holding each file's bytes, and a path can be resolved relative to an
 * assembly's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Shoreline_Tracer_Library
{
    public class ClassFileUtils
    {
        public static IEnumerable<(string imagePath, string label)> LoadImagesFromDirectory(string folder, bool useFolderNameAsLabel)
            => Directory.GetFiles(folder, "*", searchOption: SearchOption.AllDirectories)
                .Where(x => Path.GetExtension(x) is ".jpg" or ".png")
                    .Select<string, (string, string)>(useFolderNameAsLabel ? imagePath => (imagePath, Directory.GetParent(imagePath).Name) : imagePath => (imagePath, GetLeadingLetters(Path.GetFileName(imagePath))));

        /// <summary>
        /// Lazy: each file is read only when its item is enumerated.
        /// </summary>
        public static IEnumerable<ImageItem> LoadInMemoryImagesFromDirectory(string folder, bool useFolderNameAsLabel = true)
            => LoadImagesFromDirectory(folder, useFolderNameAsLabel)
                    .Select(x => new ImageItem(File.ReadAllBytes(x.imagePath), x.label, x.imagePath));

        /// <summary>
        /// Joins the directory holding the assembly's file with relativePath.
        /// </summary>
        public static string GetAbsolutePath(Assembly assembly, string relativePath)
        {
            var _dataRoot = new FileInfo(assembly.Location);
            var assemblyFolderPath = _dataRoot.Directory.FullName;

            return Path.Combine(assemblyFolderPath, relativePath);
        }

        /// <summary>
        /// Letters before the first non-letter: "cat12.png" gives "cat", and a name starting with a
        /// digit gives "".
        /// </summary>
        private static string GetLeadingLetters(string fileName)
        {
            for (int i = 0; i < fileName.Length; i++)
            {
                if (!char.IsLetter(fileName[i]))
                {
                    return fileName.Substring(0, i);
                }
            }
            return fileName;
        }
    }
}
