// Stand-in for SharePoint's SPBuiltInFieldId: the ids of the built-in fields every list has.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Only eleven of SharePoint's built-in field ids are defined in this stub; SharePoint defines
    /// many more.
    /// </summary>
    public static class SPBuiltInFieldId
    {
        public static readonly Guid ID = new Guid("1d22ea11-1e32-424e-89ab-9fedbadb6ce1");
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
        public static readonly Guid LinkTitle = new Guid("82642ec8-ef9b-478f-acf9-31f7d45fbc31");
        public static readonly Guid LinkTitleNoMenu = new Guid("bc91a437-52e7-49e1-8c4e-4698904b2b6d");
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
        public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
        public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
        public static readonly Guid Attachments = new Guid("67df98f4-9dec-48ff-a553-29bece9c5bf4");
        public static readonly Guid ContentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
        public static readonly Guid ContentTypeId = new Guid("03e45e84-1992-4d42-9116-26f756012634");
    }
}
