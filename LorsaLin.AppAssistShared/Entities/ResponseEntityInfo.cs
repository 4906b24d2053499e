/*
 * Generic response envelope: a payload of type T with a version, a success flag and a list of
 * messages.
 */
using System.Collections.Generic;

namespace LorsaLin.AppAssist.Entities
{
    public class ResponseEntityInfo<T>
    {
        public string Version { get; set; }

        public T Entity { get; set; }

        public bool ReturnStatus { get; set; }

        public List<string> ReturnMessage { get; set; }
    }
}
