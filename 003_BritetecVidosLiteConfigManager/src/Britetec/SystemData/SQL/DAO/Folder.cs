/*
 * Holds one folder of a tree, with a stored parent_id and a separate Parent reference. FullName
 * walks the Parent links to build a pipe-separated path, e.g. root A with child B gives A|B.
 */
namespace Britetec.SystemData.SQL.DAO
{
    public class Folder
    {
        public int id { get; set; }
        public string name { get; set; }
        public int position { get; set; }
        public int parent_id { get; set; }

        public string FullName
        {
            get
            {
                // Only the Parent reference is followed, so a folder with parent_id set but Parent
                // null reports just its own name.
                if (Parent!=null)
                {
                    return string.Join("|", Parent.FullName, this.name);
                }
                else
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// Arguments arrive as id, name, pool, position, parent but are passed on as name,
        /// position, pool, and the long values are cast to int.
        /// </summary>
        public Folder(long id, string name, int pool, long position, long parent_id) : this(name, (int) position, pool)
        {
            this.id = (int) id;
            this.parent_id = (int) parent_id;
        }

        public int pool { get; set; } = -1;


        /// <summary>
        /// Creates a root folder
        /// </summary>
        public Folder(string name, int position = 0, int pool = -1)
        {
            this.name = name;
            this.position = position;
            this.pool = pool;
        }

        public Folder(int parent, string name, int position = 0, int pool = -1) : this(name, position, pool)
        {
            parent_id = parent;
        }

        public Folder Parent { get; set; }

    }
}
