/*
 * Reads whole XML data files into task, scale or command root objects with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MTStdDataExchange.Entity;

namespace MTStdDataExchange.DataInput
{
    /// <summary>
    /// 读取标准数据文件
    /// </summary>
    public static class MTCommonDataInput
    {
        public static MT_TASK_ALL TaskInput(String file)
        {
            return Read<MT_TASK_ALL>(file);
        }

        public static MT_SCALE_ALL ScaleInfoInput(String file)
        {
            return Read<MT_SCALE_ALL>(file);
        }

        public static MT_CMD_ALL CommandInput(String file)
        {
            return Read<MT_CMD_ALL>(file);
        }

        private static T Read<T>(String file)
        {
            // The stream is closed when Deserialize returns or throws; a missing file throws from
            // OpenRead.
            using (FileStream stream = File.OpenRead(file))
            {
                // A new serializer is built on each call; XML that does not match T's shape makes
                // Deserialize throw InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
