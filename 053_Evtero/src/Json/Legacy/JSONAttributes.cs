/*
 * Attributes that mark members for JSON mapping. JSONValueAttribute keeps a name and splits it on
 * ':' into a path, so "a:b" yields {"a", "b"}; JSONKeyAttribute carries no data.
 */
using System;

namespace Evtero.Json.Legacy
{
	public class JSONValueAttribute : Attribute
	{
        public string[] Path
        {
            get
            {
                return path;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Path is only filled here, so it stays null until Name is assigned, and it is
                // rebuilt on every assignment.
                path = name.Split(':');
            }
        }
        public bool IsRequired { get; set; }
        public JSONType Type { get; set; }

        private string[] path;
        private string name;
    }

	public class JSONKeyAttribute : Attribute
	{

	}

}
