using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;

namespace ComicsReader
{
    public class IsolatedStorageHelper
    {
        /// <summary>
        /// Returns all directories under the current directory, recursively
        /// </summary>
        /// <param name="pattern">Search pattern, e.g. "/*"</param>
        /// <param name="storeFile">Isolated Storage File to search</param>
        /// <returns>All subdirectories</returns>
        public static string[] GetAllDirectories(string pattern, IsolatedStorageFile storeFile)
        {
            // Get base directory of pattern
            // Take the directory, then add its filename to the front of the pattern
            // This stops "/TestFolder/dir1/dir2" becoming "/dir/dir2"
            string dir = System.IO.Path.GetDirectoryName(pattern);

            if (dir != "")
                dir += "/";

            // Get directories at first level
            string[] directories = storeFile.GetDirectoryNames(pattern);

            // Create an extendable string collection
            List<string> directoryCollection = new List<string>(directories);


            // Loop over each directory and search it (NB using a for() loop so numDirs is updated)
            for (int i = 0, numDirs = directories.Length; i < numDirs; i++)
            {
                // Add a slash to the current entry
                string currentDir = directoryCollection[i] + "/";

                // Get all subdirectories of the current directory
                string[] subDirs = GetAllDirectories(dir + currentDir + "*", storeFile);

                // Add the current path (dir) to each entry in subdirs
                for (int j = 0; j < subDirs.Length; j++)
                    subDirs[j] = currentDir + subDirs[j];

                // Insert the subDirs into position i+1
                directoryCollection.InsertRange(i + 1, subDirs);

                // Adjust i and numDirs to account for the new strings
                i += subDirs.Length;
                // Skipping past the inserted entries stops them from being searched again, because
                // the recursion already covered their subtrees. Example: ["A","B"], where A has a
                // child X, becomes ["A","A/X","B"], and the next index lands on "B".
                numDirs += subDirs.Length;
            }

            // The list is depth-first: each subdirectory follows its parent, and paths are
            // relative to the pattern's directory.
            return directoryCollection.ToArray();
        }
    }
}
