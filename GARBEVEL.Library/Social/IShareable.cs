using System;

namespace GARBEVEL.Library.Social
{
    /// <summary>
    /// Something the user can share through the platform's share sheet.
    /// </summary>
    public interface IShareable
    {
        string Text { get; set; }

        void Share();
    }

    public interface IShareableLink : IShareable
    {
        Uri Link { get; set; }
    }

    public interface IShareableImage : IShareable
    {
        Uri ImageUri { get; set; }
    }

    public interface IShareableText : IShareable
    {
    }
}
