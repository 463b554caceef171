/*
 * Folder tree node. Its files and subFolders lists are settable and stay null until they are
 * assigned.
 */
using System.Collections.Generic;

namespace XamarinAlrelioCore.representations
{
    public class OrangeFolderObject
    {
        public string id { get; set; }
        public string parentId { get; set; }
        public string name { get; set; }
        public List<OrangeFileObject> files { get; set; }
        public List<OrangeFolderObject> subFolders { get; set; }
    }
}
