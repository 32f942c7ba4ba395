/*
 * Describes an avatar's appearance as a tree of plain property classes nested inside
 * AvatarDetails. AvatarDetail is the root and holds identity strings, a complexion number, several
 * morph values, an eyes string, a tracking flag, and Hair, Head, Body and Clothing branches. Each
 * branch holds per-item classes, mostly pairs of t and c strings, with m strings on some items.
 * None of these classes has any logic. Unset properties keep their defaults: null for strings,
 * lists and nested objects, and 0 for numbers. FriendsList is the one class that initialises its
 * own data.
 */
using System.Collections.Generic;

public class AvatarDetails
{
    public class Hair2
    {
        public string t { get; set; }
        public string m { get; set; }
        public string c { get; set; }
        public double _Cutoff { get; set; }
    }

    /// <summary>
    /// Hair adds one more level, so its item data is read through hair.hair.
    /// </summary>
    public class Hair
    {
        public Hair2 hair { get; set; }
    }

    public class Eyebrows
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Underwear
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Underlayertop
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Underlayerbottom
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Socks
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Swimwear
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Top
    {
        public string t { get; set; }
        public string c { get; set; }
        public string m { get; set; }
    }

    public class Bottom
    {
        public string t { get; set; }
        public string c { get; set; }
        public string m { get; set; }
    }

    /// <summary>
    /// Underwear and Swimwear are the same classes that Body uses, so an item of either kind has
    /// the same shape under Clothing and under Body.
    /// </summary>
    public class Clothing
    {
        public Underwear underwear { get; set; }
        public Shoes shoes { get; set; }
        public Swimwear swimwear { get; set; }
        public Top top { get; set; }
        public Bottom bottom { get; set; }
    }

    /// <summary>
    /// The face keeps a plain skin string next to its item objects, as Body does.
    /// </summary>
    public class Head
    {
        public string skin { get; set; }
        public Lips lips { get; set; }
        public Eyebrows eyebrows { get; set; }
        public Mustache mustache { get; set; }
        public Beard beard { get; set; }
    }

    public class Mustache
    {
        public string t { get; set; }
        public string c { get; set; }

    }

    public class Beard
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Lips
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    public class Body
    {
        public string skin { get; set; }
        public Tattoo tattoo { get; set; }
        public Underwear underwear { get; set; }
        public Swimwear swimwear { get; set; }
        public Socks socks { get; set; }
        public Underlayertop underlayertop { get; set; }
        public Underlayerbottom underlayerbottom { get; set; }
    }

    public class Tattoo
    {
        public string t { get; set; }
        public string c { get; set; }
    }

    /// <summary>
    /// Mat adds underscored _SpecColor and _Shininess to the n, t, s and c strings; _Shininess is a
    /// double and defaults to 0 when unset.
    /// </summary>
    public class Mat
    {
        public string n { get; set; }
        public string t { get; set; }
        public string s { get; set; }
        public string c { get; set; }
        public string _SpecColor { get; set; }
        public double _Shininess { get; set; }
    }

    /// <summary>
    /// Shoes differ from the other items: they hold an m string and a list of Mat entries instead
    /// of t and c strings.
    /// </summary>
    public class Shoes
    {
        public string m { get; set; }
        public List<Mat> mats { get; set; }
    }

    public class AvatarDetail
    {
        public string name { get; set; }
        public string gender { get; set; }
        public string role { get; set; }
        public string heritage { get; set; }
        public int complexion { get; set; }
        /// <summary>
        /// The morph values are doubles with no range enforced here.
        /// </summary>
        public double sizemorph { get; set; }
        public double musclemorph { get; set; }
        public double facemorph { get; set; }
        public double nosemorph { get; set; }
        public double mouthmorph { get; set; }
        public Hair hair { get; set; }
        public string eyes { get; set; }
        public Head head { get; set; }
        public Body body { get; set; }
        public bool bTracked { get; set; }
        public Clothing clothing { get; set; }
    }

    public class FriendsList
    {
        /// <summary>
        /// Avatars starts as an empty list rather than null. The public setter can still replace
        /// it, including with null.
        /// </summary>
        public FriendsList()
        {
            Avatars = new List<string>();
        }
        public List<string> Avatars { get; set; }
    }

}
