/*
 * Looks up user-facing texts by key through the Strings resource manager, falling back to the key
 * itself when there is no text. The most recently constructed instance is reachable through the
 * static Instance. A private dictionary of English texts for the same kind of keys is filled by
 * InitFromDictionary, but GetString reads the resource manager, not that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Discovery
{
    public class LocalizedResources
    {
        /// <summary>
        /// Public and static, set by every constructor call, so it holds the latest instance and
        /// stays null until the first one is built.
        /// </summary>
        public static LocalizedResources mInstance;
        public static LocalizedResources Instance
        {
            get { return LocalizedResources.mInstance; }
        }

        private Dictionary<string, string> mDictionary = new Dictionary<string, string>();

        public LocalizedResources()
        {
            mInstance = this;
        }

        /// <summary>
        /// ResourceManager.GetString returns null for an unknown key, and both null and an empty
        /// string fall back to the key. For example an unknown key "Foo" returns "Foo", so a
        /// missing text shows its key on screen.
        /// </summary>
        public string GetString(string idName)
        {
            string res = Strings.ResourceManager.GetString(idName);
            if (res != null && res != "")
            {
                return res;
            }
            else
            {
                return idName;
            }
        }

        /// <summary>
        /// Indexer assignment overwrites existing keys, so calling this again just rewrites the
        /// same values.
        /// </summary>
        private void InitFromDictionary()
        {
            mDictionary["Account"] = "Account";
            mDictionary["BloomHi"] = "Bloom Hi";
            mDictionary["BloomLow"] = "Bloom Low";
            mDictionary["BloomOff"] = "Bloom Off";
            mDictionary["BuyFull"] = "Buy Full";
            mDictionary["CheckOutOtherProducts"] = "Check also out our other products:";
            mDictionary["Continue"] = "Continue";
            mDictionary["Controls"] = "Controls";

            // These control labels are padded with spaces to 20 characters, the length of the
            // Controls_Switch text, so they share one width.
            mDictionary["Controls_Fly_Walk"] = "Fly/Walk            ";
            mDictionary["Controls_Jump"] = "Jump                ";
            mDictionary["Controls_Materials"] = "Materials           ";
            mDictionary["Controls_Move"] = "Move                ";
            mDictionary["Controls_Pause"] = "Pause Menu          ";
            mDictionary["Controls_Portal"] = "Portal Menu         ";
            mDictionary["Controls_Switch"] = "Switch GUI/Game mode";
            // The two Y labels are not padded like the entries above.
            mDictionary["Controls_YInverted"] = "Y Inverted";
            mDictionary["Controls_YNormal"] = "Y Normal";

            mDictionary["CreateWorld"] = "Create World";
            mDictionary["Days"] = "days";
            mDictionary["Delete"] = "Delete";
            mDictionary["DeleteWorld"] = "Delete World";
            mDictionary["ExitToMainMenu"] = "Exit To Main Menu";
            mDictionary["ExitGame"] = "Exit Game";
            mDictionary["Farewell"] = "Goodbye";
            mDictionary["FogOff"] = "Fog Off";
            mDictionary["FogOn"] = "Fog On";
            mDictionary["GoBack"] = "Go Back";
            mDictionary["Graphics"] = "Graphics";
            // The same text ConnectionManager uses as its default message of the day.
            mDictionary["Greeting"] = "Welcome to Discovery!";
            mDictionary["Info"] = "Info";
            mDictionary["Info_BuyFull"] = "Buy Full Version";
            mDictionary["Info_InviteFriend"] = "Invite A Friend";
            mDictionary["Info_ReviewApp"] = "Review App";
            mDictionary["Info_SubmitBug"] = "Submit A Bug";
            mDictionary["Info_Thanks"] = "Thanks!";
            mDictionary["JumpToPortal"] = "Jump To Portal";
            mDictionary["MATERIALSELECTION"] = "Drag Materials To Slots";
            mDictionary["Name"] = "Name";
            mDictionary["NewWorld"] = "New World";
            mDictionary["Options"] = "Options";
            mDictionary["OnlineBrowser"] = "Online Browser";
            mDictionary["PAUSEMENU"] = "Game Paused";
            mDictionary["PlayCoop"] = "Play Coop";
            mDictionary["PlayEditWorld"] = "Play/Edit World";
            mDictionary["PlayedTime"] = "Played Time";
            mDictionary["PORTALMENU"] = "Portal Menu";
            mDictionary["PressToPlay"] = "PRESS TO PLAY";
            mDictionary["RealyDelete"] = "Really Delete";
            mDictionary["Seed"] = "Seed";
            mDictionary["SetPortal"] = "Set Portal";
            mDictionary["SinglePlayer"] = "Single Player";
            mDictionary["Sound"] = "Sound";
            mDictionary["SoundLoud"] = "Loud";
            mDictionary["SoundOff"] = "Off";
            mDictionary["SoundQuiet"] = "Quiet";
            mDictionary["TerrainType"] = "Terrain Type";
            mDictionary["Thanks"] = "Thanks!";
            mDictionary["VisibilityFar"] = "Far";
            mDictionary["VisibilityMed"] = "Med";
            mDictionary["VisibilityNear"] = "Near";
            mDictionary["WORLDINFO"] = "World Info";
            mDictionary["WORLDMENU"] = "World Menu";
            mDictionary["WorldName"] = "World Name";
            mDictionary["Apply"] = "Apply";
            mDictionary["PlayWorld"] = "Play World";
            // The HUD labels end in a separator and a space, leaving room for a value written
            // after them.
            mDictionary["HUD_Coordinate"] = "Coor: ";
            mDictionary["HUD_Altimeter"] = "Alt.: ";
            mDictionary["HUD_Time"] = "Time: ";
        }
    }
}
