/*
 * Plain data record holding a request id and a recipient string.
 */
using UnityEngine;

namespace Controller
{
    public class FbInviteFriendsResponce
    {
        public string requestId;

        public string to;

        public FbInviteFriendsResponce()
        {
        }
    }
}
