/*
 * Groups an index, a byte array, an HttpWebRequest and a FileToken as one settable record with no
 * behavior of its own.
 */
using System.Linq.Expressions;
using System.Net; 
using System.Web.Script.Serialization;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using CaldaVel.Entity; 
 
namespace CaldaVel.Utils
{
    public class SliceItem
    {
        public int index { get; set; }
        public HttpWebRequest request { get; set; }
        public byte[] data { get; set; }

        public FileToken ft { get; set; }
    }
}
