// Stands in for LitJson's JsonData (a parsed JSON value), wrapping a System.Text.Json node.
using System.Text.Json.Nodes;

namespace LitJson
{
    public class JsonData
    {
        private readonly JsonNode m_Node;

        public JsonData(JsonNode node)
        {
            m_Node = node;
        }

        /// <summary>Null when the key is absent.</summary>
        public JsonData this[string prop_name]
        {
            get
            {
                JsonNode node = m_Node.AsObject()[prop_name];
                return node == null ? null : new JsonData(node);
            }
            set { m_Node.AsObject()[prop_name] = value?.m_Node.DeepClone(); }
        }

        public static explicit operator int(JsonData data)
        {
            return data.m_Node.GetValue<int>();
        }

        public static explicit operator bool(JsonData data)
        {
            return data.m_Node.GetValue<bool>();
        }

        /// <summary>A string value without quotes, a number as written, otherwise the JSON text.</summary>
        public override string ToString()
        {
            return m_Node == null ? string.Empty : m_Node.ToString();
        }
    }
}
