using System;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// An embedded image with its content.
    /// </summary>
    [Serializable]
    public class ScreenShot : ScreenShotInfo
    {
        public virtual byte[] Image { get; set; }
    }
}
