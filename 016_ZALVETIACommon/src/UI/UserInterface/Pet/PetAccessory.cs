/*
 * Accessory ids, each with an explicit number and a Value display label. Members are grouped by
 * prefix: Deer 321 to 335, Fox 341 to 358 and Beagle 360 to 364. The numbers 336 to 340 and 359
 * are unassigned. Because the numbers are explicit, reordering members keeps their values. No
 * member is 0, so default(PetAccessory) has no name.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public enum PetAccessory
    {
        /// <summary>
        /// Labels repeat across groups. For example, Elite Crown labels both DeerEliteCrown (321)
        /// and BeagleEliteCrown (360), so look up by number, not by label.
        /// </summary>
        [Value("Elite Crown")]
        DeerEliteCrown = 321,

        [Value("Polo Hat")]
        DeerPoloHat = 322,

        [Value("Lumberjack Hat")]
        DeerLumberjackHat = 323,

        [Value("Old Money Glasses")]
        DeerOldMoneyGlasses = 324,

        [Value("Wizard Hat")]
        DeerWizardHat = 325,

        [Value("Xmas Holly")]
        DeerXmasHolly = 326,

        [Value("Elite Cape")]
        DeerEliteCape = 327,

        [Value("Polo Shirt")]
        DeerPoloShirt = 328,

        [Value("Lumberjack Shirt")]
        DeerLumberjackShirt = 329,

        [Value("Old Money Sweater")]
        DeerOldMoneySweater = 330,

        [Value("Wizard Scarf")]
        DeerWizardScarf = 331,

        [Value("Xmas Wreath")]
        DeerXmasWreath = 332,

        [Value("Elite Bracelet")]
        DeerEliteBracelet = 333,

        [Value("Polo Socks")]
        DeerPoloSocks = 334,

        [Value("Xmas Bells")]
        DeerXmasBells = 335,


        [Value("Elite Helmet")]
        FoxEliteHelmet = 341,

        [Value("Fairy Crown")]
        FoxFairyCrown = 342,

        [Value("Harlequin Hat")]
        FoxHarlequinHat = 343,

        [Value("Musketeer Hat")]
        FoxMusketeerHat = 344,

        [Value("Sailor Hat")]
        FoxSailorHat = 345,

        [Value("Scientist Glasses")]
        FoxScientistGlasses = 346,

        [Value("Elite Armor")]
        FoxEliteArmor = 347,

        [Value("Fairy Dress")]
        FoxFairyDress = 348,

        [Value("Harlequin Suit")]
        FoxHarlequinSuit = 349,

        [Value("Musketeer Chest")]
        FixMusketeerChest = 350,

        [Value("Sailor Shirt")]
        FoxSailorShirt = 351,

        [Value("Scientist Coat")]
        FoxScientistCoat = 352,

        [Value("Elite Shoes")]
        FoxEliteShoes = 353,

        [Value("Musketeer Boots")]
        FoxMusketeerBoots = 354,

        [Value("Scientist Slippers")]
        FoxScientistSlippers = 355,

        [Value("Fairy Wings")]
        FoxFairyWings = 356,

        [Value("Harlequin Tail Bow")]
        FoxHarlequinTailBow = 357,

        [Value("Sailor Tail Rubber Ring")]
        FoxSailorTailRubberRing = 358,


        [Value("Elite Crown")]
        BeagleEliteCrown = 360,

        [Value("Mail Man Hat")]
        BeagleMailManHat = 361,

        /// <summary>
        /// This label is shared with DeerEliteCape (327).
        /// </summary>
        [Value("Elite Cape")]
        BeagleEliteCape = 362,

        [Value("Mail Man Shirt")]
        BeagleMailManShirt = 363,

        /// <summary>
        /// This is the last member; its Elite Shoes label is shared with FoxEliteShoes (353).
        /// </summary>
        [Value("Elite Shoes")]
        BeagleEliteShoes = 364
    }
}
