using System;
namespace ZaldaTia.Video
{
    /// <summary>
    /// Mutable data holder; no property is validated or required here.
    /// </summary>
    public class VideoCall
    {
        // Task ID
        public string Id {get; set;}
        // Task Title
        public string Title {get; set;}

        public VideoState State {get; set;}

        // Desired start time
        public DateTimeOffset StartTime {get; set;}

        public string Url {get; set;}

    }
}
