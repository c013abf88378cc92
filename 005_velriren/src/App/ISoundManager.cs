/*
 * Service contract for reading and setting volume per sound channel; Call and Video alias Phone
 * and Media.
 */
using VelriRen.Data;
using VelriRen.Log;
using Xamarin.Essentials;

namespace VelriRen.App {
  public enum SoundChannel {
    Phone, System, Ring, Media, Alarm, Notification,
    Call = Phone, Video = Media
  }

  public interface ISoundManager : IAppService {
    int GetVolume(SoundChannel ch);
    void SetVolume(SoundChannel ch, int volume);
    void LogDebug();
  }
}
