/*
 * Holds a group and its target name, applying the rename only when SetNewName is called, so
 * renaming can be deferred.
 */
using Autodesk.AutoCAD.DatabaseServices;



namespace FenteRix
{
    class GroupToRename
    {
        public GroupToRename(Group grp, string newName)
        {
            GroupClass = grp;
            NewName = newName;
        }
        Group GroupClass { get; set; }
        string NewName { get; set; }

        public void SetNewName()
        {
            GroupClass.Name = NewName;
        }


    }
}
