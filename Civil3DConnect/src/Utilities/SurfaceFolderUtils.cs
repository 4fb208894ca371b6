/*
 * Finds or creates a folder under the surface root folder of the current drawing, matching on the
 * folder's leaf name. GetOrCreateFolder gets the root and has FindFolderByName search the whole
 * folder tree depth-first, comparing the last path segment without regard to case. Only when
 * nothing matches does it create a direct child of the root, which the caller's transaction must
 * be able to open for write. A blank name returns ObjectId.Null without touching the database.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;

namespace Civil3DConnect.Utilities
{
    public class SurfaceFolderUtils
    {
        public static ObjectId GetOrCreateFolder(Transaction ts, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return ObjectId.Null;

            var curDb = Application.DocumentManager.CurrentDocument.Database;

            // The root is resolved from the current document's database, not from the transaction
            // passed in.
            ObjectId surfaceRoot = FolderUtil.GetNonAlignmentRootFolder(
                Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface)), curDb);

            // look for an existing Surface folder with that leaf name
            ObjectId existing = FindFolderByName(
                ts, surfaceRoot, name, StringComparison.OrdinalIgnoreCase);

            // A match anywhere in the tree wins, so a folder at /A/Existing is returned for the
            // name "existing".
            if (!existing.IsNull)
                return existing;

            // not found → create it
            var folder = (Folder)ts.GetObject(surfaceRoot, OpenMode.ForWrite);
            return folder.CreateFolder(name);   // returns new ObjectId
        }
        /// <summary>
        /// Walks the tree with an explicit stack, testing the root itself first and returning the
        /// first folder popped whose leaf name matches. The default comparison is ordinal, but
        /// GetOrCreateFolder passes OrdinalIgnoreCase.
        /// </summary>
        private static ObjectId FindFolderByName(Transaction ts,
                                  ObjectId rootFolderId,
                                  string targetName,
                                  StringComparison cmp = StringComparison.Ordinal)
        {
            if (string.IsNullOrEmpty(targetName))
                return ObjectId.Null;

            var stack = new Stack<ObjectId>();
            stack.Push(rootFolderId);

            while (stack.Count > 0)
            {
                ObjectId id = stack.Pop();
                Folder folder = null;

                // When a folder cannot be opened or cast, its children are never pushed, so its
                // whole branch is left out of the search.
                try
                {
                    folder = (Folder)ts.GetObject(id, OpenMode.ForRead);
                    if (folder == null || folder.IsErased)
                        continue;

                    // Compare the last non-empty segment of its path
                    if (string.Equals(LastSegment(folder.GetPath()),
                                      targetName,
                                      cmp))
                        return id;                       // match!

                    // otherwise queue its child folders
                    foreach (ObjectId childId in folder.GetSubFolders())
                        stack.Push(childId);
                }
                catch
                {
                    // skip unreadable folders rather than aborting the whole search
                }
            }

            return ObjectId.Null;   // nothing matched
        }

        // helper: return the last segment of a “/foo/bar” path
        private static string LastSegment(string path)
        {
            // A null or empty path yields an empty string, which never equals the non-empty
            // target.
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            var bits = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty segments are dropped, so "/Surfaces/Existing/" yields "Existing" and "///"
            // yields an empty string.
            return bits.Length == 0 ? string.Empty : bits[bits.Length - 1];
        }
    }

}
