/*
 * Easy Save 3 serializer for the SettingProfile ScriptableObject, covering twelve named settings.
 * Writing emits each setting under a fixed key. Reading walks the stored keys in any order and
 * assigns each recognized one onto an existing instance, so keys absent from the data leave the
 * current value untouched and unknown keys are skipped. Booleans and the locale string use the
 * built-in ES3 type instances, while nested settings types are resolved through ES3TypeMgr. The
 * graphics profile is written by value and loaded into the existing GraphicSettingProfile object.
 */
using ES3Internal;
using UnityEngine.Scripting;

namespace ES3Types
{
	/// <summary>
	/// These names match the keys used in the write calls and in the read switch, so a rename has
	/// to change all three places.
	/// </summary>
	[Preserve]
	[ES3Properties(new string[]
	{
		"enableCameraShake",
		"enableNetworkStatusDisplay",
		"enableTutorial",
		"aimDownSightMode",
		"audioSetting",
		"mouseInputSetting",
		"controllerSetting",
		"voiceChatSetting",
		"displaySetting",
		"graphicSettingProfile",
		"localeCode",
		"isAutoSaveEnabled"
	})]
	public class ES3UserType_SettingProfile : ES3ScriptableObjectType
	{
		public static ES3Type Instance;

		public ES3UserType_SettingProfile()
			: base(typeof(SettingProfile))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteScriptableObject(object obj, ES3Writer writer)
		{
			SettingProfile settingProfile = (SettingProfile)obj;
			writer.WriteProperty("enableCameraShake", settingProfile.enableCameraShake, ES3Type_bool.Instance);
			writer.WriteProperty("enableNetworkStatusDisplay", settingProfile.enableNetworkStatusDisplay, ES3Type_bool.Instance);
			writer.WriteProperty("enableTutorial", settingProfile.enableTutorial, ES3Type_bool.Instance);
			// Types without a static instance are looked up, or created, through ES3TypeMgr at
			// write time.
			writer.WriteProperty("aimDownSightMode", settingProfile.aimDownSightMode, ES3TypeMgr.GetOrCreateES3Type(typeof(AimDownSightMode), true));
			writer.WriteProperty("audioSetting", settingProfile.audioSetting, ES3TypeMgr.GetOrCreateES3Type(typeof(AudioSetting), true));
			writer.WriteProperty("mouseInputSetting", settingProfile.mouseInputSetting, ES3TypeMgr.GetOrCreateES3Type(typeof(MouseInputSetting), true));
			writer.WriteProperty("controllerSetting", settingProfile.controllerSetting, ES3TypeMgr.GetOrCreateES3Type(typeof(ControllerSetting), true));
			writer.WriteProperty("voiceChatSetting", settingProfile.voiceChatSetting, ES3TypeMgr.GetOrCreateES3Type(typeof(VoiceChatSetting), true));
			writer.WriteProperty("displaySetting", settingProfile.displaySetting, ES3TypeMgr.GetOrCreateES3Type(typeof(DisplaySetting), true));
			// Written by value, so the graphics settings' contents are stored inline rather than
			// as a reference.
			writer.WriteProperty("graphicSettingProfile", settingProfile.GraphicSettingProfile, ES3.ReferenceMode.ByValue);
			writer.WriteProperty("localeCode", settingProfile.localeCode, ES3Type_string.Instance);
			writer.WriteProperty("isAutoSaveEnabled", settingProfile.isAutoSaveEnabled, ES3Type_bool.Instance);
		}

		protected override void ReadScriptableObject<T>(ES3Reader reader, object obj)
		{
			SettingProfile settingProfile = (SettingProfile)obj;
			foreach (string property in reader.Properties)
			{
				switch (property)
				{
				case "enableCameraShake":
					settingProfile.enableCameraShake = reader.Read<bool>(ES3Type_bool.Instance);
					break;
				case "enableNetworkStatusDisplay":
					settingProfile.enableNetworkStatusDisplay = reader.Read<bool>(ES3Type_bool.Instance);
					break;
				case "enableTutorial":
					settingProfile.enableTutorial = reader.Read<bool>(ES3Type_bool.Instance);
					break;
				case "aimDownSightMode":
					// Reading without an explicit ES3Type lets Easy Save resolve the type itself,
					// matching the manager lookup used when writing.
					settingProfile.aimDownSightMode = reader.Read<AimDownSightMode>();
					break;
				case "audioSetting":
					settingProfile.audioSetting = reader.Read<AudioSetting>();
					break;
				case "mouseInputSetting":
					settingProfile.mouseInputSetting = reader.Read<MouseInputSetting>();
					break;
				case "controllerSetting":
					settingProfile.controllerSetting = reader.Read<ControllerSetting>();
					break;
				case "voiceChatSetting":
					settingProfile.voiceChatSetting = reader.Read<VoiceChatSetting>();
					break;
				case "displaySetting":
					settingProfile.displaySetting = reader.Read<DisplaySetting>();
					break;
				case "graphicSettingProfile":
				{
					// The loaded value is passed to SetValue on the current profile instead of
					// being assigned, so the settings profile keeps its existing
					// GraphicSettingProfile reference.
					GraphicSettingProfile value = reader.Read<GraphicSettingProfile>();
					settingProfile.GraphicSettingProfile.SetValue(value);
					break;
				}
				case "localeCode":
					settingProfile.localeCode = reader.Read<string>(ES3Type_string.Instance);
					break;
				case "isAutoSaveEnabled":
					settingProfile.isAutoSaveEnabled = reader.Read<bool>(ES3Type_bool.Instance);
					break;
				default:
					// Skip consumes the unrecognized value so the loop stays aligned on the next
					// key.
					reader.Skip();
					break;
				}
			}
		}
	}

	public class ES3UserType_SettingProfileArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes the element type's Instance at construction time, so ES3UserType_SettingProfile
		/// must exist first or the element type passed is null.
		/// </summary>
		public ES3UserType_SettingProfileArray()
			: base(typeof(SettingProfile[]), ES3UserType_SettingProfile.Instance)
		{
			Instance = this;
		}
	}
}
