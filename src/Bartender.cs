/*
 * Drives a networked bar NPC: it seats itself at the nearest tagged bar, walks between serving
 * points, takes drink orders, plays matching bartender and prop animations, and spawns drink
 * objects for customers. A paid order runs ChargeUser, then Billing.DebitUserBySKU, then
 * ChargeResults, which on success sends a "Tend" RPC through MakeBartenderRequest.
 * MakeBartenderMove walks to the serving point nearest the customer and queues a DrinkRequest in
 * OrderedDrinks on arrival. Update starts the animation for the front request, and the
 * Create*Glass/CreateBeerBottle methods later dequeue it and call CreatePendingDrink.
 * CreateExistingDrink rebuilds a drink from a network property table, and chat lines are sent with
 * placeholder substitution.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Bartender : MonoBehaviour {

    /// <summary>
    /// Text that replaces #TAPORCLICK# in chat lines; Start switches it to "TAP" on handheld
    /// devices.
    /// </summary>
    public string TapOrClick = "CLICK";
    public const string GAME_TITLE = "[Bartender] ";
    /// <summary>
    /// Used twice in LookAtBarCustomerPlayer: as the overlap-sphere radius, and as the horizontal
    /// (x/z) distance an avatar must be within to count as a potential customer.
    /// </summary>
    private const float BAR_INTERACTION_DISTANCE = 3.0f;
    /// <summary>
    /// Sent once to human customers who appear in no "bar." high-score category; #TAPORCLICK# is
    /// resolved in AddGameChatMessage(string).
    /// </summary>
    public const string BARTENDER_INSTRUCTION = "Select a drink from the menu.  #TAPORCLICK# on my avatar if you don't see it.";
    /// <summary>
    /// #PLAYER# and #GENDER# placeholders are filled in by AddGameChatMessage(string,
    /// SurrealNavAgent); lines without them are sent as written.
    /// </summary>
    private string[] BARTENDER_GREETINGS = new string[] { "Hey there, #PLAYER#, what can I get you?", "Anything to drink today, #GENDER#?", "Thirsty, #GENDER#?", "What will it be, #GENDER#", "What are we drinking?", "A cool one, #GENDER#?", "You look like you could use a stiff one!", "What can I get you for?" };
    private string[] BARTENDER_INSUFFICIENT_FUNDS_COMMENTS = new string[] { "No worries, #GENDER#, If it were up to me...", "Sorry, management rules, you know how it is", "Gotta keep the boat afloat, you know what I'm saying?", "The only thing free on this boat is the download!", "They run a tight ship, what can I tell you...", "What can I tell you, #GENDER#, they run a tight ship...", "Gotta put gas in the engine for the car to go...", "Gotta put a quarter in the machine to get the gum, right?", "Hang a minute, a guy that loves buying rounds is coming by soon", "No dime in the jukebox, no music, #GENDER#" };
    private string[] BARTENDER_TAKE_ORDER_COMMENTS = new string[] { "Sounds good, #GENDER#", "You got it, #GENDER#", "Coming up, #GENDER#", "Coming right up!" };
    private string[] BARTENDER_BEER_DELIVERY_COMMENTS = new string[] { "Here you go, #GENDER#", "That's a cool one!", "This one's for you!", "Here's a cold brewsky for you, #GENDER#", "One of these days it'll fall", "Here's a light one" };
    private string[] BARTENDER_WHISKEY_DELIVERY_COMMENTS = new string[] { "No rocks in that one, #GENDER#", "Got this bourbon at the last stop, let me know what you think", "On the rocks, here you go", "Straight up, #GENDER#", "Burns your throat nicely, this one", "This one's aged longer than that lady on the chaise lounge, you know what I'm saying?", "This one will float your boat, I'm telling you!" };
    private string[] BARTENDER_MARTINI_DELIVERY_COMMENTS = new string[] { "Shaken, not stirred", "Sorry, out of olives #GENDER#", "Now that's a Cosmo Kramer would love!", "Everyone's going Bond today.  Here you go!", "That's our Carl Sagan, it's out of this world, I tell ya" };
    private string[] BARTENDER_IDLE_GESTURE_COMMENTS = new string[] { };
    private string[] BARTENDER_SCORE_COMMENTS = new string[] { };
    /// <summary>
    /// Pools of address words used for #GENDER#; RandomGenderWord picks from the male or female
    /// pool by the avatar's bIsFemale flag.
    /// </summary>
    private string[] MALE_GENDER = new string[] { "buddy", "pal", "dude", "Mister", "friend", "bro", "guy" };
    private string[] FEMALE_GENDER = new string[] { "gal", "girl", "Miss", "lassy", "lass", "philly", "hon", "honey", "beautiful", "gorgeous" };
    public Transform bar;
    protected NavMeshAgent agent;
    protected Animator animator;
    protected Animator barpropsanimator;
    protected Transform barprops;
    /// <summary>
    /// Orders waiting to be prepared, in arrival order. MakeBartenderMove and OnServingPointArrival
    /// add to it, Update peeks the front to start its animation, and the
    /// Create*Glass/CreateBeerBottle methods dequeue it.
    /// </summary>
    private Queue<DrinkRequest> OrderedDrinks = new Queue<DrinkRequest>();
    /// <summary>
    /// Time.time after which the master client may pick a new random walk or idle expression;
    /// taking orders pushes it further out.
    /// </summary>
    protected float fTimeToDoSomething = 1.0f;
    protected string sClassName = "role";
    protected string sProps = "_props";
    protected GameObject goBeer;
    protected GameObject goWhiskey;
    protected GameObject goMartini;
    /// <summary>
    /// Set by LookAtBarCustomerPlayer; while it is non-null that method does no further sphere
    /// scans.
    /// </summary>
    private SurrealNavAgent potentialCustomer;
    /// <summary>
    /// The request whose animation was last started, compared by reference in Update so one request
    /// does not restart its animation every frame.
    /// </summary>
    private DrinkRequest OrderedDrink;
    private SurrealNavAgent sunavi;

    /// <summary>
    /// Filled in Start from the bar's children whose names start with "ServingPoint";
    /// MakeBartenderMoveDirect and Update's random walk index into it.
    /// </summary>
    public List<Transform> lServingPoints = new List<Transform>();

    /// <summary>
    /// The integer value of each member is written to the "bartender" animator parameter, and
    /// MakeBartenderRequest adds 63 to it. Members run from 0 (not_tending) to 9 (bar_whiskey1), so
    /// bar_beer1 is 6, bar_martini1 is 7 and bar_whiskey1 is 9.
    /// </summary>
    public enum Bartending
    {
        not_tending,
        bar_idle1,
        bar_idle2,
        bar_idle3,
        bar_juggle1,
        bar_juggle2,
        bar_beer1,
        bar_martini1,
        bar_shakershow1,
        bar_whiskey1
    }

    private string RandomInsufficientFundsSentence()
    {
        // The integer overload of Random.Range excludes its upper bound, so the index always falls
        // inside the array; the other pickers below work the same way.
        int sentence = UnityEngine.Random.Range(0, BARTENDER_INSUFFICIENT_FUNDS_COMMENTS.Length);
        return BARTENDER_INSUFFICIENT_FUNDS_COMMENTS[sentence];
    }

    private string RandomBeerDeliverySentence()
    {
        int sentence = UnityEngine.Random.Range(0, BARTENDER_BEER_DELIVERY_COMMENTS.Length);
        return BARTENDER_BEER_DELIVERY_COMMENTS[sentence];
    }

    private string RandomWhiskeyDeliverySentence()
    {
        int sentence = UnityEngine.Random.Range(0, BARTENDER_WHISKEY_DELIVERY_COMMENTS.Length);
        return BARTENDER_WHISKEY_DELIVERY_COMMENTS[sentence];
    }

    private string RandomMartiniDeliverySentence()
    {
        int sentence = UnityEngine.Random.Range(0, BARTENDER_MARTINI_DELIVERY_COMMENTS.Length);
        return BARTENDER_MARTINI_DELIVERY_COMMENTS[sentence];
    }

    /// <summary>
    /// Chooses a remark matching the delivered drink; any value that is not beer, whiskey or
    /// martini gets the fixed "Here you go!".
    /// </summary>
    private string RandomDeliverySentence(Bartending barTending)
    {
        string sentence = string.Empty;
        switch (barTending)
        {
            case Bartending.bar_beer1:
                sentence = RandomBeerDeliverySentence();
                break;

            case Bartending.bar_whiskey1:
                sentence = RandomWhiskeyDeliverySentence();
                break;

            case Bartending.bar_martini1:
                sentence = RandomMartiniDeliverySentence();
                break;
            default:
                sentence = "Here you go!";
                break;
        }
        return sentence;
    }

    private string RandomTakeOrderSentence()
    {
        int sentence = UnityEngine.Random.Range(0, BARTENDER_TAKE_ORDER_COMMENTS.Length);
        return BARTENDER_TAKE_ORDER_COMMENTS[sentence];
    }
    
    private string RandomGreetingSentence()
    {
        int sentence = UnityEngine.Random.Range(0, BARTENDER_GREETINGS.Length);
        return BARTENDER_GREETINGS[sentence];
    }

    /// <summary>
    /// Picks a random word from the pool matching the avatar's gender. The initial "Miss"/"Mister"
    /// value is replaced in both branches.
    /// </summary>
    private string RandomGenderWord(bool bIsFemale)
    {
        string word = bIsFemale ? "Miss" : "Mister";
        int index = 0;
        if (!bIsFemale)
        {
            index = UnityEngine.Random.Range(0, MALE_GENDER.Length);
            word = MALE_GENDER[index];
        }
        else
        {
            index = UnityEngine.Random.Range(0, FEMALE_GENDER.Length);
            word = FEMALE_GENDER[index];
        }
        return word;
    }

	// Use this for initialization
    private ChatManager chatManager;
	void Start () {

        #region random
        // Mixes the object's name hash with the current tick count so bartenders with different
        // names, or started at different times, get different random sequences. The (int) cast
        // keeps the low 32 bits of the tick count, and the sum wraps silently in C#'s default
        // unchecked context.
        int iSeed = Animator.StringToHash(this.name);
        DateTime dtNow = DateTime.Now;
        UnityEngine.Random.seed = iSeed + (int)dtNow.Ticks;
        #endregion

        #region chat
        // Chat lines are dropped until this runs, because AddGameChatMessage checks chatManager
        // for null.
        chatManager = new ChatManager();
         #endregion
        // Reused list that CountBarActivity clears and fills before each score upload.
        playerScores = new List<Scores.Score>();

        // With this class the name is "bartender". It is used as the tag of the bar objects and as
        // the animator parameter name, and it turns sProps into "bartender_props".
        sClassName = GetType().Name.ToLower();
        sProps = sClassName.ToLower() + sProps;
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        sunavi = GetComponent<SurrealNavAgent>();
        if (agent != null)
        {
            // NavMeshAgent priorities run from 0 (most important) to 99, so 99 makes the bartender
            // the agent that gives way when avoiding others.
            agent.avoidancePriority = 99;
        }
                
        // Keeps the tagged object closest to the bartender. For example, with bars 4 m and 2 m
        // away, the 4 m one is kept first and then replaced by the 2 m one. If no object has the
        // tag, bar keeps whatever value it already had.
        GameObject[] bars = GameObject.FindGameObjectsWithTag(sClassName);
        Debug.LogWarning("got " + bars.Length + " bars");
        float fLastDistance = float.PositiveInfinity;
        foreach (GameObject go in bars)
        {
            float fDistance = Vector3.Distance(transform.position, go.transform.position);
            if (fDistance < fLastDistance)
            {
                Debug.LogWarning("distance to bar awas " + fDistance);
                bar = go.transform;
                fLastDistance = fDistance;
            }
        }
        if (bar != null)
        {
            // Takes the bar's orientation, then turns half a circle about world up so the
            // bartender faces the opposite way to the bar's forward axis.
            this.transform.rotation = bar.rotation;
            // 180 degree turn
            this.transform.Rotate(Vector3.up, 180);

            // The props object is a sibling of the bar named "bartender_props". It is activated
            // and snapped onto the bartender so its animation lines up with the bartender's;
            // LateUpdate then keeps it following the animator root.
            barprops = bar.parent.Find(sProps);
            Debug.LogWarning("showing bar " + barprops + " at " + barprops.position);
            barprops.gameObject.SetActive(true);
            barpropsanimator = barprops.GetComponent<Animator>();
            barprops.rotation = this.gameObject.transform.rotation;
            barprops.position = this.gameObject.transform.position;
            Debug.LogWarning("transform " + this.gameObject.transform.position + " animator " + animator.bodyPosition + " and root " + animator.rootPosition);
            // Both animators start in the same first idle state through the shared "bartender"
            // integer parameter.
            animator.SetInteger(sClassName.ToLower(), (int)Bartending.bar_idle1);
            barpropsanimator.SetInteger(sClassName.ToLower(), (int)Bartending.bar_idle1);
        }
        //
        // go find the objects referred to by Bartending enum so we can copy them later on
        //
        foreach (Transform child in bar.parent)
        {
            // Serving-point markers keep their transforms for navigation, but their renderers are
            // turned off so they are invisible at runtime.
            if (child.name.StartsWith("ServingPoint"))
            {
                lServingPoints.Add(child);
                MeshFilter filter = child.gameObject.GetComponent<MeshFilter>();
                MeshRenderer renderer = child.gameObject.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }
        foreach (Transform child in barprops)
        {
            // Drink templates are found by lowercase name substring, tested in the order beer,
            // martini, smallglass. A name containing both "beer" and "martini" counts as beer, and
            // if several children match the same word, the last one found wins.
            if (child.name.ToLower().Contains("beer"))
            {
                goBeer = child.gameObject;
            }
            else if (child.name.ToLower().Contains("martini"))
            {
                goMartini = child.gameObject;
            }
            else if (child.name.ToLower().Contains("smallglass"))
            {
                goWhiskey = child.gameObject;
            }
        }
        #region chat
        if ((SystemInfo.deviceType == DeviceType.Handheld))
            TapOrClick = "TAP";
        #endregion

	}

    /// <summary>
    /// Maps the three drink values to the SKU strings "beer", "martini" and "whiskey"; every other
    /// value gives an empty string. ChargeResults maps the same strings back to enum values, so the
    /// two must stay in step.
    /// </summary>
    public static string BarSKU(Bartending barCommand)
    {
        string sSku = string.Empty;
        switch (barCommand)
        {
            case Bartending.bar_beer1:
                sSku = "beer";
                break;
            case Bartending.bar_martini1:
                sSku = "martini";
                break;
            case Bartending.bar_whiskey1:
                sSku = "whiskey";
                break;
            default:
                break;
        }
        return sSku;
    }
    
    /// <summary>
    /// True when the animator's Speed and Direction floats are both exactly 0 and its
    /// idleexpressions integer is no_expression, meaning the bartender is neither moving nor
    /// playing an idle expression.
    /// </summary>
    private bool IsFinishedWithNonBartenderAction()
    {
        bool bIdle = false;
        bool bNonBartenderAction = false;
        bIdle = animator.GetFloat("Speed") == 0 && animator.GetFloat("Direction") == 0;
        bNonBartenderAction = animator.GetInteger("idleexpressions") == (int)SurrealNavAgent.IdleExpressions.no_expression;
        return bIdle && bNonBartenderAction;
    }
    /// <summary>
    /// Coroutine that lets a slid beer bottle travel until it stops, then hands the drink to the
    /// player.
    /// </summary>
    IEnumerator StopBottleOnDelivery(GameObject goRequestingPlayer, Rigidbody realBottle, DrinkObject drink)
    {
        RaycastHit realBottleHit = new RaycastHit();
        if (realBottle != null && goRequestingPlayer != null)
        {
            float fStartTime = Time.time;
            while (realBottle != null)
            {
                // Each frame a ray is cast straight down from the bottle. While it is over a
                // collider whose name starts with "bar_table", the bottle keeps sliding. Once it
                // is over anything else, is moving, and more than 0.5 s have passed since the
                // start, the rigidbody is put to sleep and the loop ends. If the ray hits nothing,
                // or the bottle is destroyed, nothing is stopped that frame; destruction ends the
                // loop.
                if (Physics.Raycast(realBottle.transform.position, -Vector3.up, out realBottleHit))
                {
                    if (realBottleHit.collider.name.StartsWith("bar_table"))
                    {
                        // keep going
                    }
                    else if (realBottle.velocity.magnitude > 0 && Time.time - fStartTime > .5)
                    {
                        realBottle.Sleep();
                        break;
                    }
                }
                // Yielding 0 resumes the coroutine on the next frame.
                yield return 0;
            }
            // OnSurrealClick runs with the requesting player once the loop ends, including when
            // the loop ended because the bottle object was destroyed.
            if (drink != null)
            {
                drink.OnSurrealClick(goRequestingPlayer);
            }
        }
    }
    
    /// <summary>
    /// Static rebuild of an already-existing drink from a network property table. It needs no
    /// Bartender instance and finds the templates itself. DrinkType must be the enum-name suffix
    /// CreatePendingDrink puts into names, such as "beer1", "whiskey1" or "martini1"; any other
    /// value creates nothing.
    /// </summary>
    public static void CreateExistingDrink(Hashtable hashProps, string UsableObjectActualName, string UsableObjectOwnerName, string DrinkType)
    {
        if (hashProps != null)
        {
            string sClassName = "bartender";
            string sProps = sClassName + "_props";
            // The object tagged "bartender" is treated as the bar, matching Start, which looks up
            // bars by the lowercased class name as tag. Its parent must hold a "bartender_props"
            // child containing the drink templates.
            GameObject goBartender = GameObject.FindGameObjectWithTag(sClassName);
            if (goBartender == null)
            {
                return;
            }
            Transform bar = goBartender.transform;
            if (bar == null)
            {
                return;
            }
            Transform barprops = bar.transform.parent.Find(sProps);
            if (barprops == null)
            {
                return;
            }
            GameObject goBeer = null;
            GameObject goMartini = null;
            GameObject goWhiskey = null;
            GameObject goInstance = null;
            foreach (Transform child in barprops)
            {
                if (child.name.ToLower().Contains("beer"))
                {
                    goBeer = child.gameObject;
                }
                else if (child.name.ToLower().Contains("martini"))
                {
                    goMartini = child.gameObject;
                }
                else if (child.name.ToLower().Contains("smallglass"))
                {
                    goWhiskey = child.gameObject;
                }
            }
            Hashtable hashParent = null;
            string sParentName = string.Empty;
            bool bHasParent = false;
            // The drink counts as still inside its own wrapper when the recorded parent name
            // contains the drink's name. For example, parent "Ann_DrinkObject_beer1_002_parent"
            // contains "Ann_DrinkObject_beer1_002". In that case the wrapper takes the parent's
            // recorded pose and the glass stays its child.
            if (hashProps.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.uoparent])) {
                hashParent = (Hashtable)hashProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.uoparent]];
                if (hashParent != null)
                {
                    sParentName = (string)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.uoname]];
                }
                if (sParentName != null && sParentName != string.Empty && sParentName.IndexOf(UsableObjectActualName) >= 0) {
                    bHasParent = true;
                }
            }
            GameObject goGlass = null;
            switch (DrinkType)
            {
                case "beer1":
                    // Each branch builds the copy while inactive, renames the wrapper
                    // "<name>_parent" and the glass to the drink's own name, puts the glass on
                    // layer 23, gives it a collider and a DrinkObject owned by the avatar found at
                    // "Avatars/<owner>", then activates it.
                    goInstance = Instantiate(goBeer);
                    if (goInstance != null)
                    {
                        goInstance.SetActive(false);
                        goInstance.name = UsableObjectActualName + "_parent";
                        goInstance.transform.localScale = new Vector3(1, 1, 1);
                        if (hashParent != null && bHasParent)
                        {
                            goInstance.transform.rotation = (Quaternion)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                            goInstance.transform.position = (Vector3)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                        }
                        Rigidbody realBottle = goInstance.AddComponent<Rigidbody>();
                        GameObject goChild = goInstance.transform.Find("beerBottle").gameObject;
                        DrinkObject glass = null;
                        if (goChild != null)
                        {
                            glass = goChild.AddComponent<DrinkObject>();
                            glass.goObjectOwner = GameObject.Find("Avatars/" + UsableObjectOwnerName);
                            goChild.layer = 23; // UsableObject
                            goChild.AddComponent<BoxCollider>();
                            goChild.name = UsableObjectActualName;
                        }
                        // Unlike a fresh delivery, the rebuilt bottle gets no force. Gravity is
                        // off, Y is frozen and the body is put to sleep so it rests where placed.
                        realBottle.useGravity = false;
                        realBottle.constraints = RigidbodyConstraints.FreezePositionY;
                        goInstance.SetActive(true);
                        realBottle.Sleep();
                        goGlass = goChild;
                    }
                    break;
                case "whiskey1":
                    goInstance = Instantiate(goWhiskey);
                    if (goInstance != null)
                    {
                        goInstance.SetActive(false);
                        goInstance.name = UsableObjectActualName + "_parent";
                        goInstance.transform.localScale = new Vector3(1, 1, 1);
                        if (hashParent != null && bHasParent)
                        {
                            goInstance.transform.rotation = (Quaternion)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                            goInstance.transform.position = (Vector3)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                        }
                        GameObject goChild = goInstance.transform.Find("smallGlass").gameObject;
                        if (goChild != null)
                        {
                            DrinkObject glass = goChild.AddComponent<DrinkObject>();
                            glass.goObjectOwner = GameObject.Find("Avatars/" + UsableObjectOwnerName);
                            goChild.layer = 23; // UsableObject
                            goChild.AddComponent<BoxCollider>();
                            goChild.name = UsableObjectActualName;
                        }
                        goInstance.SetActive(true);
                        goGlass = goChild;
                    }
                    break;
                case "martini1":
                    goInstance = Instantiate(goMartini);
                    if (goInstance != null)
                    {
                        goInstance.SetActive(false);
                        goInstance.name = UsableObjectActualName + "_parent";
                        goInstance.transform.localScale = new Vector3(1, 1, 1);
                        if (hashParent != null && bHasParent)
                        {
                            goInstance.transform.rotation = (Quaternion)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                            goInstance.transform.position = (Vector3)hashParent[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                        }
                        GameObject goChild = goInstance.transform.Find("martiniGlass").gameObject;
                        if (goChild != null)
                        {
                            DrinkObject glass = goChild.AddComponent<DrinkObject>();
                            glass.goObjectOwner = GameObject.Find("Avatars/" + UsableObjectOwnerName);
                            goChild.layer = 23; // UsableObject
                            goChild.AddComponent<BoxCollider>();
                            goChild.name = UsableObjectActualName;
                        }
                        goInstance.SetActive(true);
                        goGlass = goChild;
                    }
                    break;
            }
            //
            // no parent? not a child of another object?  thats easy
            //
            if (!bHasParent && goGlass != null)
            {
                if (hashParent == null)
                {
                    goGlass.transform.parent = null;
                    goGlass.transform.localRotation = (Quaternion)hashProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                    goGlass.transform.localPosition = (Vector3)hashProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                    if (goGlass != null)
                    {
                        Destroy(goInstance);
                    }
                }
                else
                {
                    goGlass.transform.parent = null;
                    if (goInstance != null)
                    {
                        Destroy(goInstance);
                    }
                    // The parent is looked up by name in the scene. If none matches,
                    // the glass stays at the root.
                    GameObject goParent = GameObject.Find(sParentName);
                    Transform parent = goParent != null ? goParent.transform : null;
                    if (parent != null)
                    {
                        goGlass.transform.parent = parent;
                    }
                    goGlass.transform.localRotation = (Quaternion)hashProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                    goGlass.transform.localPosition = (Vector3)hashProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                }
            }

            // Child parts of the glass are restored from entries in hashProps keyed by each
            // child's name; each entry is a table holding scale, position and rotation.
            if (goGlass != null)
            {
                foreach (Transform tChild in goGlass.transform)
                {
                    if (hashProps.ContainsKey(tChild.name))
                    {
                        Hashtable hashChild = (Hashtable)hashProps[tChild.name];
                        tChild.localScale = (Vector3)hashChild[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.uoscale]];
                        tChild.localPosition = (Vector3)hashChild[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.position]];
                        tChild.localRotation = (Quaternion)hashChild[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.rotation]];
                    }
                }
            }
        }
    }

    private List<Scores.Score> playerScores;
    /// <summary>
    /// Uploads a score of 1 in the given category for every call. For a drink, once prices are
    /// loaded, it also uploads the drink's Reals price in the bartapchamp category. The price comes
    /// from the first SKU whose name starts with BarSKU's string; an empty prefix would match the
    /// first SKU.
    /// </summary>
    private void CountBarActivity(string AvatarName, Scores.Category scoreCat, Bartending barTending)
    {
        playerScores.Clear();
        Scores.Score tempPass = new Scores.Score();
        tempPass.Avatar = AvatarName;
        tempPass.scoreType = Scores.ScoreType.Wins;
        tempPass.score = 1;
        playerScores.Add(tempPass);
        Scores.UploadScore(Scores.Game.bar, scoreCat, playerScores);
        if (barTending != Bartending.bar_idle1 && Inventory.bPricesLoaded)
        {
            Scores.Score newScore = new Scores.Score();
            newScore.Avatar = AvatarName;
            newScore.scoreType = Scores.ScoreType.Wins;
            string sSku = BarSKU(barTending);
            foreach (Inventory.SKU sku in Inventory.skuHolder.skulist)
            {
                if (sku.SKUName.StartsWith(sSku))
                {
                    newScore.score = sku.RealsPrice;
                    playerScores.Clear();
                    playerScores.Add(newScore);
                    Scores.UploadScore(Scores.Game.bar, Scores.Category.bartapchamp, playerScores);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Human customers get the how-to instruction only if their name is in neither Winners nor
    /// HighScorers of any "bar." category. They then get a greeting, and a barflychamp visit is
    /// counted. NPCs skip all of that. Every customer then makes the bartender come over with a
    /// bar_idle1 request, which Update dequeues without animating.
    /// </summary>
    public void NewCustomer(SurrealNavAgent sunaviCustomer)
    {
        if (!sunaviCustomer.bIsAnNPC)
        {
            bool bInstructed = false;
            foreach (string cat in Scores.highScores.Keys)
            {
                if (cat.StartsWith("bar."))
                {
                    Scores.HighScore hs = Scores.highScores[cat];
                    bInstructed = hs.Winners.ContainsKey(sunaviCustomer.name);
                    if (!bInstructed)
                    {
                        bInstructed = hs.HighScorers.ContainsKey(sunaviCustomer.name);
                    }
                    if (bInstructed)
                    {
                        break;
                    }
                }
            }
            if (!bInstructed)
            {
                AddGameChatMessage(BARTENDER_INSTRUCTION);
            }
            AddGameChatMessage(RandomGreetingSentence(), sunaviCustomer);
            CountBarActivity(sunaviCustomer.name, Scores.Category.barflychamp, Bartending.bar_idle1);
        }
        MakeBartenderMove(sunaviCustomer.gameObject, Bartending.bar_idle1);
    }

    /// <summary>
    /// Spawns the ordered drink for the requesting player. Before this, the caller must have
    /// removed the request from OrderedDrinks.
    /// </summary>
    public void CreatePendingDrink(DrinkRequest dr)
    {
        int Count = 0;
        if (dr != null)
        {
            // Counts the drinks this player already owns to give the new one a numbered name. Only
            // exact DrinkObject instances are counted, and FindObjectsOfType returns active
            // objects only.
            UnityEngine.Object[] objectArray = UnityEngine.Object.FindObjectsOfType(typeof(DrinkObject));
            foreach (UnityEngine.Object o in objectArray)
            {
                if (o.GetType() == typeof(DrinkObject))
                {
                    DrinkObject drink = (DrinkObject)o;
                    if (drink.goObjectOwner == dr.goRequestingPlayer)
                    {
                        Count++;
                    }
                }
            }
            //
            // set the drink's name based on its owner, type and count
            //
            {
                // Takes the enum name after its first underscore. For example, "bar_beer1" has its
                // underscore at index 3, which gives "beer1". For a player "Ann" who already owns
                // one drink, Count is 1 and the name becomes "Ann_DrinkObject_beer1_001".
                // CreateExistingDrink relies on this suffix as its DrinkType.
                string sDrinkType = dr.drink.ToString().Substring(dr.drink.ToString().IndexOf("_") + 1);
                string sActualName = dr.goRequestingPlayer.name + "_" + typeof(DrinkObject).Name + "_" + sDrinkType + "_" + Count.ToString("d3");
                string sParentName = sActualName + "_parent";
                GameObject goInstance = null;
                // The delivery remark is sent before the drink is built, and each drink branch
                // counts its own score category.
                AddGameChatMessage(RandomDeliverySentence(dr.drink), dr.goRequestingPlayer.GetComponent<SurrealNavAgent>());
                switch (dr.drink)
                {
                    case Bartending.bar_beer1:
                        CountBarActivity(dr.goRequestingPlayer.name, Scores.Category.beerchamp, Bartending.bar_beer1);
                        goInstance = Instantiate(goBeer);
                        if (goInstance != null)
                        {
                            goInstance.SetActive(false);
                            goInstance.name = sParentName;
                            goInstance.transform.localScale = new Vector3(1, 1, 1);
                            goInstance.transform.rotation.SetLookRotation(transform.position);
                            goInstance.transform.position = goBeer.transform.position;
                            Rigidbody realBottle = goInstance.AddComponent<Rigidbody>();
                            GameObject goBottle = goInstance.transform.Find("beerBottle").gameObject;
                            DrinkObject glass = null;
                            if (goBottle != null)
                            {
                                // Lifts the bottle so its base sits on the bar top: the top of the
                                // bar collider plus half the bottle renderer's height. For
                                // example, a bar top at y 1.0 and a bottle half-height of 0.12
                                // give y 1.12.
                                float fBarTop = bar.GetComponent<Collider>().bounds.max.y;
                                float fBottleBottomOffset = goBottle.GetComponent<Renderer>().bounds.extents.y;
                                goInstance.transform.position = new Vector3(goInstance.transform.position.x, fBarTop + fBottleBottomOffset, goInstance.transform.position.z);
                                // 
                                // this is the drink you want
                                //
                                glass = goBottle.AddComponent<DrinkObject>();
                                glass.goObjectOwner = dr.goRequestingPlayer;
                                goBottle.layer = 23; // UsableObject
                                goBottle.AddComponent<BoxCollider>();
                                goBottle.name = sActualName;
                            }
                            // Without gravity and with Y frozen, the bottle can only slide across
                            // the bar surface. The torque spins it about its own vertical axis.
                            realBottle.useGravity = false;
                            realBottle.constraints = RigidbodyConstraints.FreezePositionY;
                            goInstance.SetActive(true);
                            realBottle.AddTorque(-realBottle.transform.up * 200);
                            if (dr.goRequestingPlayer != null)
                            {
                                Animator playerAvatarAnimator = dr.goRequestingPlayer.GetComponent<Animator>();
                                if (playerAvatarAnimator != null)
                                {
                                    // Aims at a point 0.5 m in front of the player, shifted up to
                                    // 0.5 m sideways at random. The direction vector is not
                                    // normalised, so the impulse grows with distance: a target 2 m
                                    // away gets an impulse of magnitude 2.
                                    float fOffset = UnityEngine.Random.Range(-.5f, .5f);
                                    Vector3 vPointNearPlayer = dr.goRequestingPlayer.transform.position + dr.goRequestingPlayer.transform.forward * .5f + dr.goRequestingPlayer.transform.right * fOffset;
                                    Vector3 vDirection = vPointNearPlayer - realBottle.transform.position;
                                    realBottle.AddForce(vDirection, ForceMode.Impulse);
                                }
                                // StopBottleOnDelivery halts the slide and hands the bottle over,
                                // so only the beer is delivered after a delay.
                                StartCoroutine(StopBottleOnDelivery(dr.goRequestingPlayer, realBottle, glass));
                            }
                        }
                        break;
                    case Bartending.bar_whiskey1:
                        CountBarActivity(dr.goRequestingPlayer.name, Scores.Category.whiskeychamp, Bartending.bar_whiskey1);
                        goInstance = Instantiate(goWhiskey);
                        if (goInstance != null)
                        {
                            goInstance.SetActive(false);
                            goInstance.name = sParentName;
                            goInstance.transform.localScale = new Vector3(1, 1, 1);
                            goInstance.transform.rotation.SetLookRotation(transform.position);
                            goInstance.transform.position = goWhiskey.transform.position;
                            GameObject goGlass = goInstance.transform.Find("smallGlass").gameObject;
                            DrinkObject glass = null;
                            if (goGlass != null)
                            {
                                glass = goGlass.AddComponent<DrinkObject>();
                                glass.goObjectOwner = dr.goRequestingPlayer;
                                goGlass.layer = 23; // UsableObject
                                goGlass.AddComponent<BoxCollider>();
                                goGlass.name = sActualName;
                            }
                            // Whiskey and martini have no physics; the glass is handed to its
                            // owner as soon as it is active.
                            goInstance.SetActive(true);
                            if (glass != null)
                            {
                                glass.OnSurrealClick(glass.goObjectOwner);
                            }
                        }
                        break;
                    case Bartending.bar_martini1:
                        CountBarActivity(dr.goRequestingPlayer.name, Scores.Category.martinichamp, Bartending.bar_martini1);
                        goInstance = Instantiate(goMartini);
                        if (goInstance != null)
                        {
                            goInstance.SetActive(false);
                            goInstance.name = sParentName;
                            goInstance.transform.localScale = new Vector3(1, 1, 1);
                            goInstance.transform.rotation.SetLookRotation(transform.position);
                            goInstance.transform.position = goMartini.transform.position;
                            GameObject goGlass = goInstance.transform.Find("martiniGlass").gameObject;
                            DrinkObject glass = null;
                            if (goGlass != null)
                            {
                                glass = goGlass.AddComponent<DrinkObject>();
                                glass.goObjectOwner = dr.goRequestingPlayer;
                                goGlass.layer = 23; // UsableObject
                                goGlass.AddComponent<BoxCollider>();
                                goGlass.name = sActualName;
                            }
                            goInstance.SetActive(true);
                            if (glass != null)
                            {
                                glass.OnSurrealClick(glass.goObjectOwner);
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Each of these three helpers dequeues the front request and spawns it if its player still
    /// exists. Dequeue throws on an empty queue, so callers must check OrderedDrinks.Count first,
    /// as CreateNeededDrinks does. The front request is assumed to be the drink being animated,
    /// which holds because Update animates the front of the queue.
    /// </summary>
    private void CreateBeerBottle(float fTime)
    {
        DrinkRequest dr = OrderedDrinks.Dequeue();
        if (dr != null)
        {
            if (dr.goRequestingPlayer != null)
            {
                CreatePendingDrink(dr);
            }
        }
    }

    private void CreateWhiskeyGlass()
    {
        DrinkRequest dr = OrderedDrinks.Dequeue();
        if (dr != null)
        {
            if (dr.goRequestingPlayer != null)
            {
                CreatePendingDrink(dr);
            }
        }
    }

    private void CreateMartiniGlass()
    {
        DrinkRequest dr = OrderedDrinks.Dequeue();
        if (dr != null)
        {
            if (dr.goRequestingPlayer != null)
            {
                CreatePendingDrink(dr);
            }
        }
    }
    /// <summary>
    /// Watches animator curves "whiskeyglass" and "martiniglass". When one rises above 0.98 and an
    /// order is waiting, that drink is spawned; whiskey is checked first.
    /// </summary>
    private void CreateNeededDrinks()
    {
        AnimatorStateInfo asiStateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (animator.GetFloat("whiskeyglass") > .98f && OrderedDrinks.Count > 0)
        {
            CreateWhiskeyGlass();
        }
        else if (animator.GetFloat("martiniglass") > .98f && OrderedDrinks.Count > 0)
        {
            CreateMartiniGlass();
        }
    }
    /// <summary>
    /// Starts the debit coroutine for the drink's SKU; the result arrives asynchronously in
    /// ChargeResults.
    /// </summary>
    public void ChargeUser(Bartending barTending, string OurColor, string PatternName, string ShaderName)
    {      
        string sSku = BarSKU(barTending);
        StartCoroutine(Billing.DebitUserBySKU(sSku, OurColor, PatternName, ShaderName, ChargeResults, string.Empty));
    }

    /// <summary>
    /// Choice 0 ("Buy More Reals") buys Reals for the SKU the message box was opened with, which
    /// ChargeResults passed through. Any other choice makes the bartender look at the local player,
    /// wait, and comment on the missing funds.
    /// </summary>
    private void ProceedToBuy(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(ProceedToBuy, mbLevel);
        if (iChoice == 0) // OK
        {
            StartCoroutine(Billing.BuyReals(this, FBRouter.FBReals100, strKey, ChargeResults));
        }
        else
        {
            // The local player's avatar is found by the name under the "Avatars" holder.
            GameObject goBarCustomer = GameObject.Find("Avatars/" + PhotonNetwork.player.name);
            if (goBarCustomer != null)
            {
                sunavi.LookAt(goBarCustomer, HumanBodyBones.Head, .5f, .5f);
            }
            MakeBartenderIdleExpression(SurrealNavAgent.IdleExpressions.idle_longwait);
            if (goBarCustomer != null)
            {
                AddGameChatMessage(RandomInsufficientFundsSentence(), goBarCustomer.GetComponent<SurrealNavAgent>());
            }
        }
    }
    
    /// <summary>
    /// Dispatches on the billing outcome. Both failure results show the same buy-more dialog with
    /// different titles and pass sArgs as its key. On success, sArgs is mapped back from BarSKU's
    /// strings to a drink; an unmatched value leaves bar_idle1. BALANCE_UPDATED is ignored.
    /// </summary>
    private void ChargeResults(string sReturn, string sArgs)
    {
        if (sReturn == Billing.INSUFFICIENT_BALANCE)
        {
            Debug.LogWarning("DebitUserBySKU failed!  Trying to get more Reals");
            Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_TITLE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform,
                MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention, Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40", null);
        }
        else if (sReturn == Billing.UNKNOWN_BILLING_ERROR)
        {
            Debug.LogWarning("DebitUserBySKU failed for unknown reason");
            Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_CANT_GET_BALANCE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform,
                MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention, Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40", null);
        }
        else if (sReturn == Billing.CHARGE_SUCCEEDED)
        {
            Bartending barTending = Bartending.bar_idle1;
            Debug.LogWarning("purchase succeeded");
            switch (sArgs)
            {
                case "beer":
                    barTending = Bartending.bar_beer1;
                    break;
                case "martini":
                    barTending = Bartending.bar_martini1;
                    break;
                case "whiskey":
                    barTending = Bartending.bar_whiskey1;
                    break;
            }
            // The take-order line goes to Hotspot.hotSunavi, and the order is then broadcast to
            // every client.
            AddGameChatMessage(RandomTakeOrderSentence(), Hotspot.hotSunavi);
            MakeBartenderRequest(barTending);
        }
        else if (sReturn == Billing.BALANCE_UPDATED)
        {
        }
    }

    public void MakeBartenderRequest(Bartending barRequest)
    {
        // Broadcasts the order to all clients as an offset value. For example, bar_beer1 (6) is
        // sent as 69 and bar_whiskey1 (9) as 72.
        Hotspot.Router.RPC("RequestNPCInteraction", PhotonTargets.All, new object[] { this.name, "Tend", 63 + (int)barRequest });
    }

    /// <summary>
    /// Maps the strings "beer", "whiskey" and "martini" to charges; any other string does nothing.
    /// </summary>
    public void ChargeUser(string sTending)
    {
        switch (sTending)
        {
            case "beer":
                ChargeUser(Bartending.bar_beer1);
                break;
            case "whiskey":
                ChargeUser(Bartending.bar_whiskey1);
                break;
            case "martini":
                ChargeUser(Bartending.bar_martini1);
                break;
        }
    }

    public void ChargeUser(Bartending barTending)
    {
        // Charges with empty color, pattern and shader arguments.
        ChargeUser(barTending, string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Returns the bar child named "ServingPoint…" nearest the player, or null if there is none. It
    /// scans the bar's parent directly rather than lServingPoints. A null player measures from the
    /// bartender itself.
    /// </summary>
    private Transform NearestServingPoint(GameObject goPlayer)
    {
        Transform tReturn = null;
        float fLastDistance = float.PositiveInfinity;
        if (goPlayer == null)
        {
            goPlayer = this.gameObject;
        }
        if ( bar != null && bar.parent != null)
        {
            foreach (Transform child in bar.parent)
            {
                if (goPlayer != null && child.name.StartsWith("ServingPoint"))
                {
                    float fDist = Vector3.Distance(child.position, goPlayer.transform.position);
                    if (fDist < fLastDistance)
                    {
                        fLastDistance = fDist;
                        tReturn = child;
                    }
                }
            }
        }
        return tReturn;
    }

    /// <summary>
    /// Lists avatars other than the bartender that have no queued order and stand within reach of
    /// the bar. Reach is the distance from the bar to its farthest layer-11 or layer-21 child plus
    /// the agent radius. For example, a farthest point 2.5 m away and a 0.5 m radius allow 3.0 m.
    /// If there are no such children, the limit is negative infinity and nobody qualifies.
    /// </summary>
    private SurrealNavAgent[] WaitingCustomers()
    {
        GameObject goAvatarHolder = Surreal.goAvatarHolder;
        SurrealNavAgent[] sunaviAvatars = goAvatarHolder.GetComponentsInChildren<SurrealNavAgent>();
        List<SurrealNavAgent> lReturn = new List<SurrealNavAgent>();
        foreach (SurrealNavAgent sunavi in sunaviAvatars)
        {
            if (sunavi != this.sunavi)
            {
                bool bNoOrder = true;
                bool bCloseEnough = true;
                bNoOrder = true;
                foreach (DrinkRequest request in OrderedDrinks)
                {
                    if (sunavi.gameObject == request.goRequestingPlayer)
                    {
                        bNoOrder = false;
                        break;
                    }
                }
                if (bNoOrder)
                {
                    float fDist = Vector3.Distance(bar.position, sunavi.transform.position);
                    //
                    // get farthest point at the bar
                    //
                    float fFarthestPointAtBar = float.NegativeInfinity;
                    foreach (Transform chBarPoint in bar.parent)
                    {
                        if (chBarPoint.gameObject.layer == 11 /*ServingPoint*/ || chBarPoint.gameObject.layer == 21 /*BarTending*/)
                        {
                            float fPointDist = Vector3.Distance(bar.position, chBarPoint.position);
                            if (fPointDist > fFarthestPointAtBar)
                            {
                                fFarthestPointAtBar = fPointDist;
                            }
                        }
                    }
                    if (fDist > fFarthestPointAtBar + agent.radius)
                    {
                        bCloseEnough = false;
                    }
                }
                if (bNoOrder && bCloseEnough)
                {
                    lReturn.Add(sunavi);
                }
            }
        }
        return lReturn.ToArray();
    }

    /// <summary>
    /// Runs only while no potential customer is recorded. The mask 4096 is 1 &lt;&lt; 12, so only
    /// layer-12 colliders are found.
    /// </summary>
    GameObject LookAtBarCustomerPlayer()
    {
        bool bFound = false;
        GameObject goReturn = null;
        if (animator != null)
        {
            if (potentialCustomer == null)
            { 
                Collider[] colliders = Physics.OverlapSphere(animator.rootPosition, BAR_INTERACTION_DISTANCE, 4096);
                if (colliders != null)
                {
                    foreach (Collider c in colliders)
                    {
                        AvatarCollisionDetector acd = c.GetComponent<AvatarCollisionDetector>();
                        if (acd == null)
                        {
                            continue;
                        }
                        SurrealNavAgent sunavi = acd.sunavi;
                        Transform transSunavi = sunavi.transform;
                        if (sunavi != null && sunavi != this.sunavi)
                        {
                            //
                            // we need to set this so we can ignore positions below the surface we are working on...which for the bar is 0.
                            //
                            bool bDistance = Vector2.Distance(new Vector2(transSunavi.position.x, transSunavi.position.z), new Vector2(animator.bodyPosition.x, animator.bodyPosition.z)) < BAR_INTERACTION_DISTANCE;
                            if (bDistance)
                            {
                                // The loop does not stop at the first match: each qualifying
                                // avatar calls MakeBartenderMove, and the last one stays as
                                // potentialCustomer.
                                potentialCustomer = sunavi;
                                MakeBartenderMove(sunavi.gameObject, Bartending.bar_idle1);
                            }
                        }
                    }
                }
            }
        }
        return goReturn;
    }

    // Update is called once per frame
    void Update()
    {
        AnimatorStateInfo asiCurrentState = animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo asiNextState = animator.GetNextAnimatorStateInfo(0);
        float fCurTime = Time.time;

        // Random behaviour and new orders start only while the current animator state carries the
        // "bartender_idle" tag.
        bool bLoop = asiCurrentState.IsTag("bartender_idle");
        #region Randomize
        //
        // if its time, randomize the bartender
        //
        if (fCurTime > fTimeToDoSomething && PhotonNetwork.isMasterClient && bLoop)
        {
            if (lServingPoints.Count > 0)
            {
                float fTimeExtension = UnityEngine.Random.Range(10, 20);
                fTimeExtension = 10f;
                fTimeToDoSomething = Time.time + fTimeExtension;
                int iTarget = UnityEngine.Random.Range(0, lServingPoints.Count);
                long lTicks = DateTime.Now.Ticks;
                // An even tick count sends a "Walk" RPC to a random serving point. An odd one
                // plays an idle expression from idle_rock_back_and_forth up to, but not including,
                // idle_face_palm, because the integer Random.Range excludes its maximum.
                if (lTicks % 2 == 0)
                {
                    Hotspot.Router.RPC("RequestNPCInteraction", PhotonTargets.All, new object[] { this.name, "Walk", iTarget });
                }
                else
                {
                    SurrealNavAgent.IdleExpressions idleexpression = (SurrealNavAgent.IdleExpressions)UnityEngine.Random.Range((int)SurrealNavAgent.IdleExpressions.idle_rock_back_and_forth, (int)SurrealNavAgent.IdleExpressions.idle_face_palm);
                    MakeBartenderIdleExpression(idleexpression);
                }
            }
        }
        #endregion
        #region Drinks
        // A new order starts only when the bartender is idle and neither walking nor playing an
        // expression, and only once per request thanks to the OrderedDrink comparison. Drink
        // requests start their animation and stay queued until the drink is spawned. Idle and
        // not_tending requests are dequeued at once.
        if (OrderedDrinks.Count > 0 && IsFinishedWithNonBartenderAction() && bLoop)
        {
            AnimatorStateInfo asiIdle = animator.GetCurrentAnimatorStateInfo(0);
            DrinkRequest dr = OrderedDrinks.Peek();
            if (dr != OrderedDrink)
            {
                OrderedDrink = dr;
                if (dr.drink != Bartending.not_tending && dr.drink != Bartending.bar_idle1)
                {
                    PerformBartenderAndPropsAnimation(dr.drink);
                    if (PhotonNetwork.isMasterClient)
                    {
                        // Pushes the next random action 10 to 29 whole seconds away so it does not
                        // interrupt the order.
                        fTimeToDoSomething = Time.time + UnityEngine.Random.Range(10, 30);
                    }
                }
                else
                {
                    OrderedDrinks.Dequeue();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// True only while the animator's "bartender" integer holds one of the three idle values.
    /// </summary>
    private bool IsReadyToBartend()
    {
        bool bReturn = false;
        if (animator != null)
        {
            Bartending tend_tending = (Bartending)animator.GetInteger(sClassName.ToLower());
            switch (tend_tending)
            {
                case Bartending.bar_idle1:
                case Bartending.bar_idle2:
                case Bartending.bar_idle3:
                    bReturn = true;
                    break;
                default:
                    bReturn = false;
                    break;
            }
        }
        return bReturn;
    }

    void OnAnimatorMove()
    {
        if (barprops != null)
        {
        }
    }

	/// <summary>
	/// Runs after animation each frame so the props stay glued to the bartender's animated root
	/// pose.
	/// </summary>
	void LateUpdate(){
        if (barprops != null)
        {
            barprops.rotation = animator.rootRotation;
            barprops.position = animator.rootPosition;
        }
    }
    /// <summary>
    /// Keeps the bartender and props animators in lockstep by writing the same value to both; the
    /// props animator is optional.
    /// </summary>
    public void PerformBartenderAndPropsAnimation(Bartending barTending)
    {
        animator.SetInteger(sClassName.ToLower(), (int)barTending);
        if (barpropsanimator != null)
        {
            barpropsanimator.SetInteger(sClassName.ToLower(), (int)barTending);
        }
    }

    void MakeBartenderIdleExpression(SurrealNavAgent.IdleExpressions idleExpression)
    {
        sunavi.MakeIdleExpression(idleExpression);
    }

    /// <summary>
    /// Walks to serving point iTarget without a customer or arrival callback, so nothing is queued.
    /// Indices at or past the end of the list are ignored, and the move is skipped if the bartender
    /// is already within one agent radius of the point.
    /// </summary>
    public void MakeBartenderMoveDirect(int iTarget)
    {
        Transform tTarget = null;
        if (iTarget < lServingPoints.Count)
        {
            tTarget = lServingPoints[iTarget];
        }
        if (tTarget != null)
        {
            Vector3 goal = tTarget.position;
            if (Vector3.Distance(goal, this.transform.position) > agent.radius)
            { 
                sunavi.GotoServingPoint(goal, null, tTarget.gameObject, null, null);
            }
        }
    }
    

    /// <summary>
    /// Arrival callback from GotoServingPoint. It receives the DrinkRequest that MakeBartenderMove
    /// passed in and queues it.
    /// </summary>
    private void OnServingPointArrival(object sObject)
    {
        DrinkRequest dr = (DrinkRequest)sObject;
        if (dr != null)
        {
            OrderedDrinks.Enqueue(dr);
        }
    }
    /// <summary>
    /// Faces the customer, then heads for the serving point nearest them. If already within one
    /// agent radius, the request is queued immediately; otherwise it is queued by
    /// OnServingPointArrival on arrival. If no serving point exists, the request is dropped. The
    /// local bar variable here is the serving point, not the field.
    /// </summary>
    public void MakeBartenderMove(GameObject goPlayer, Bartending barTending)
    {
        //
        // look at the player that you just called
        //
        if (PhotonNetwork.isMasterClient)
        {
            // Delays the master client's next random walk or expression by 10 to 29 seconds so it
            // does not pull the bartender away from this customer.
            fTimeToDoSomething = Time.time + UnityEngine.Random.Range(10, 30);
        }
        
        if (goPlayer != null)
        {
            sunavi.LookAt(goPlayer, HumanBodyBones.Head, .5f, .5f);
        }
        if (this.bar != null)
        {
            Transform bar = NearestServingPoint(goPlayer);
            if (bar != null)
            {
                //
                // go and get your martini, whiskey, or beer
                //
                DrinkRequest dr = new DrinkRequest(goPlayer, barTending);
                Vector3 goal = bar.position;
                if (Vector3.Distance(goal, this.transform.position) > agent.radius)
                { 
                    sunavi.GotoServingPoint(goal, goPlayer, bar.gameObject, new SurrealNavAgent.ClientArrivalNotification(OnServingPointArrival), dr);
                }
                else if (dr != null)
                {
                    OrderedDrinks.Enqueue(dr);
                }
            }
        }
    }

    /// <summary>
    /// Pairs the customer's avatar with the ordered drink. Instances are compared by reference in
    /// Update.
    /// </summary>
    public class DrinkRequest
    {
        public DrinkRequest(GameObject goPlayer, Bartending orderedDrink)
        {
            goRequestingPlayer = goPlayer;
            drink =  orderedDrink;
        }

        public GameObject goRequestingPlayer { get; set; }
        public Bartending drink { get; set; }
    }

    #region chat
    
    /// <summary>
    /// Fills #PLAYER# with the avatar's name and #GENDER# with a word from RandomGenderWord.
    /// Replace substitutes every occurrence at once, so all #GENDER# slots in one line get the same
    /// word.
    /// </summary>
    public void AddGameChatMessage(string sMessage, SurrealNavAgent playerSunavi)
    {
        if (sMessage != string.Empty && sMessage != null)
        {
            if (sMessage.Contains("#PLAYER#"))
            {
                sMessage = sMessage.Replace("#PLAYER#", playerSunavi.name);
            }
            while (sMessage.Contains("#GENDER#"))
            {
                sMessage = sMessage.Replace("#GENDER#", RandomGenderWord(playerSunavi.bIsFemale));
            }
        }
        AddGameChatMessage(sMessage);
    }

    /// <summary>
    /// Prefixes the "[Bartender] " title and fills #TAPORCLICK# with "TAP" or "CLICK" before adding
    /// the line to the chat. Empty lines, and any line sent before Start creates the chat manager,
    /// are dropped.
    /// </summary>
    public void AddGameChatMessage(string sMessage)
    {
        if (chatManager != null && sMessage != string.Empty && sMessage != null)
        {
            string newLine = GAME_TITLE + sMessage;
            while (newLine.Contains("#TAPORCLICK#"))
            {
                newLine = newLine.Replace("#TAPORCLICK#", TapOrClick);
            }
            chatManager.AddLine(newLine);
        }
    }
    #endregion
}
