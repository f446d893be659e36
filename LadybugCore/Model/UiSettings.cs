/*
 * Stores UI preferences as a protobuf record covering persistence, an access token, auto-update
 * and theme. The flags default to false and the token to null, and every setter goes through
 * SetProperty.
 */
namespace LadybugCore.Model
{
    [ProtoBuf.ProtoContract]
    public class UiSettings : Record
    {
        private bool enablePersistent = false;
        [ProtoBuf.ProtoMember(1)]
        public bool EnablePersistent { get => enablePersistent; set { SetProperty(ref enablePersistent, value); } }

        /// <summary>
        /// Held as a plain string and serialized as protobuf tag 2 together with the other
        /// settings.
        /// </summary>
        private string personalAccessToken;
        [ProtoBuf.ProtoMember(2)]
        public string PersonalAccessToken { get => personalAccessToken; set { SetProperty(ref personalAccessToken, value); } }
        private bool autoUpdateEnable = false;
        [ProtoBuf.ProtoMember(3)]
        public bool AutoUpdateEnable { get => autoUpdateEnable; set { SetProperty(ref autoUpdateEnable, value); } }

        private bool darkTheme = false;
        [ProtoBuf.ProtoMember(4)]
        public bool DarkTheme { get => darkTheme; set { SetProperty(ref darkTheme, value); } }
    }
}
