/*
 * Resolves serialized type names against a four-type allow list for the project configuration.
 */
using System;
using System.Runtime.Serialization;

namespace CaltaRix.Models
{
    /// <summary>
    /// 工程配置反序列化时只接受工程配置自身的类型，文件或设备送来的其它类型一律拒绝
    /// </summary>
    class ProjectSerializeBinder : SerializationBinder
    {
        private static readonly Type[] types = { typeof(ProjectSerialize), typeof(FieldSet), typeof(FieldSetOption), typeof(System.Windows.Point) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in types)
            {
                // Only the full type name is compared and assemblyName is ignored, so a matching
                // name from any assembly resolves to the local type.
                if (type.FullName == typeName)
                    return type;
            }
            throw new SerializationException("不能识别的配置数据类型：" + typeName);
        }
    }
}
