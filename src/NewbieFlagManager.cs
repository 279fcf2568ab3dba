/*
 * Persists tutorial progress as a string of '0' and '1' characters, one per FlagType, stored in
 * PlayerPrefs under "NewbieFlag". LoadFlag reads it into the static flag string. SetFlagOn and
 * SetFlagOff change only memory until SaveFlag runs, while ResetFlag and CompleteAllFlag save
 * immediately.
 */
using UnityEngine;

public class NewbieFlagManager : MonoBehaviour {
	public enum FlagType {
		Login = 0,
		Battle,
		Signup,
		Spirit,
		Enhance,
		FriendMenu,
		FriendMsg,
		FriendRequest,
		FriendInvite,
		FriendSearch,
		FriendList,
		InvokeFriendFree,
		InvokeFriend,
		InvokeCrystle,
		EvolutionMenu,
		QuestMenu,
		Tournament,
		InviteRequest,
	}

	/// <summary>
	/// Must equal both the stored string's length and the number of FlagType members (18);
	/// SetFlagOn and SetFlagOff rebuild the string assuming exactly this length.
	/// </summary>
	private static int size = 18;
    public static string defaultFlag = "000000000000000000";
    public static string completeFlag = "111111111111111111";
    public static string flag = defaultFlag;
	public static void LoadFlag () {
		flag = PlayerPrefs.GetString("NewbieFlag", "000000000000000000");
	}
    
	public static void SaveFlag () {
		PlayerPrefs.SetString("NewbieFlag", flag);
	}
    
    public static void ResetFlag() {
        flag = defaultFlag;
        SaveFlag();
    }
    
    public static void CompleteAllFlag() {
        flag = completeFlag;
        SaveFlag();
    }
    
	/// <summary>
	/// Example: for Battle, pos is 1; front is character 0 and back is Substring(2, 16), so "000…0"
	/// becomes "010…0". A stored string shorter than size makes Substring throw.
	/// </summary>
	public static void SetFlagOn (FlagType ft) {
		int pos = (int)ft;
		string front = flag.Substring(0, pos);
		string back = flag.Substring(pos+1, size-pos-1);
		flag = front + "1" + back;
	}
	
	public static void SetFlagOff (FlagType ft) {
		int pos = (int)ft;
		string front = flag.Substring(0, pos);
		string back = flag.Substring(pos+1, size-pos-1);
		flag = front + "0" + back;
	}

    /// <summary>
    /// Only the character '1' counts as set; any other character reads as false.
    /// </summary>
    public static bool GetFlag(FlagType ft) {
        int index = (int)ft;
        if (flag[index].ToString() == "1") {
            return true;
        }
        return false;
    }
}
