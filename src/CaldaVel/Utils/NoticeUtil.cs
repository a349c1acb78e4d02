/*
 * Supplies notice text through a single static getter that keeps no state.
 */
using System.Windows;
using System.Security.Policy;
using CaldaVel.Entity;

namespace CaldaVel.Utils
{
    public class NoticeUtil
    {
        public static string GetNotice()
        {
            return "";
        }
    }
}
