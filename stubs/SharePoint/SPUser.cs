// Stand-in for SharePoint's SPUser and SPUserToken: a site user, and the token that opens a site
// as that user.
using System;

namespace Microsoft.SharePoint
{
    public class SPUser
    {
        private readonly UserData _data;

        internal SPUser(UserData data)
        {
            _data = data;
        }

        public int ID { get { return _data.Id; } }

        public string LoginName { get { return _data.Login; } }

        public string Name { get { return _data.Name; } }

        public SPUserToken UserToken { get { return new SPUserToken(_data.Login); } }
    }

    public sealed class SPUserToken
    {
        internal SPUserToken(string loginName)
        {
            LoginName = loginName;
        }

        internal string LoginName { get; private set; }
    }
}
