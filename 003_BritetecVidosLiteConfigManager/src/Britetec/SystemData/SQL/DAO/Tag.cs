/*
 * Holds one name and value pair attached to a device by its id; Device fills these from the child
 * elements of its tags node.
 */
namespace Britetec.SystemData.SQL.DAO
{
    class Tag
    {
        public int id { get; set; }
        public string name { get; set; }
        public string  value { get; set; }
        public string device_id { get; set; }

        public Tag()
        {

        }

        public Tag(string name, string value, string device_id )
        {
            this.name = name;
            this.value = value;
            this.device_id = device_id;
        }
    }
}
