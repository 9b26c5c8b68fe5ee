/*
 * Defines an item asset whose wrapped attribute fields are copied into an attribute table, and a
 * static reader that pulls the same attributes back out of one queried AttributeDatabase. Both
 * halves key on the same strings: FillAttributes writes each field under its own name, ItemHelper
 * reads the path "attributes." plus that name, and CleanExpression turns bare names in an
 * expression text into ItemHelper property reads. Rewritten text therefore reads its values from
 * whatever item queriedItem holds at the moment it runs, so the caller sets queriedItem before
 * that.
 */
using UnityEngine;
using System;

namespace VelneTo
{
    /// <summary>
    /// Item asset created from the asset menu. Besides the attribute fields it carries a sprite and
    /// three hue-shift slots; those are plain inspector data that FillAttributes does not write to
    /// the table.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemTemplate", menuName = "ELRIVIO/Templates/ItemTemplate", order = 4)]
    public class ItemTemplate : InstantiableTemplate
    {
        [Header("Specific fields")]
        public Sprite sprite;
        /// <summary>
        /// Each shift slot is an enable flag followed by a select colour and a target colour; the
        /// second and third slots repeat the layout with suffixes 2 and 3.
        /// </summary>
        public bool enableShift1;
        public Color selectHue;
        public Color targetHue;
        public bool enableShift2;
        public Color selectHue2;
        public Color targetHue2;
        public bool enableShift3;
        public Color selectHue3;
        public Color targetHue3;
        
        
        [Tooltip("true if alcohol, drug etc")]
        public boolValue addictive = new boolValue(false);
        [Tooltip("true if contains alcohol")]
        public boolValue alcoholic = new boolValue(false);
        [Tooltip("true for humans and fauna, not plants")]
        public boolValue alive = new boolValue(false);
        [Tooltip("0 = support (canvas, paper), 1 = graphical tool (pen, ink), 2 = finished piece of work (masterpiece)")]
        public intValue art_material = new intValue(0, false);
        [Tooltip("-1 to 1 (i.e. use in grooming contest)")]
        public floatValue attractiveness = new floatValue(0);
        [Tooltip("-1 to 1 (from ink to flour)")]
        public floatValue brightness = new floatValue(0);
        [Tooltip("true if burnable, procudes n heat (typically, axe:10)")]
        public floatValue burn = new floatValue(0, useRange: false);
        [Tooltip("made of any kind of solid dirt material (among other things)")]
        public boolValue ceramic = new boolValue(false);
        [Tooltip("can be used to climb (i.e. rope)")]
        public boolValue climbing = new boolValue(false);
        [Tooltip("true if wearable (pants, glasses, wand)")]
        public boolValue cloths = new boolValue(false);
        /// <summary>
        /// description, the four grammar articles, key_shape, label, label_true and template are
        /// the string attributes; ItemHelper returns them as string, and a stored null comes back
        /// as null.
        /// </summary>
        [Tooltip("would complete the sentence (this is ...)")]
        public stringValue description = new stringValue("description");
        [Tooltip("can be used to dig (i.e. shovel)")]
        public boolValue digging = new boolValue(false);
        [Tooltip("true if edible (even for alive animals) high value for high nutriments (typically, banana:10)")]
        public floatValue edible = new floatValue(0);
        [Tooltip("0 = no charge, -1 = anion, 1 = cation")]
        public floatValue electric_charge = new floatValue(0);
        [Tooltip("true if needs electricity to work (i.e. computer)")]
        public boolValue electric_powered = new boolValue(false);
        [Tooltip("true if producing electricity (i.e. battery)")]
        public boolValue electric_produce = new boolValue(false);
        [Tooltip("true for other living animals but not humans (i.e. could be used to carry the cart, steak=false, feather=false)")]
        public boolValue fauna = new boolValue(false);
        [Tooltip("can be attracted by magnets (i.e. axe, not all metals)")]
        public boolValue ferromagnetic = new boolValue(false);
        [Tooltip("true if producing fire (i.e. box of matches)")]
        public boolValue fire_produce = new boolValue(false);
        [Tooltip("vegetal with very few modifications (i.e. true for myrrh, false for incense)")]
        public boolValue flora = new boolValue(false);
        [Tooltip("grammar")]
        public stringValue grammar_aArticle = new stringValue("a");
        [Tooltip("grammar")]
        public stringValue grammar_standardArticle = new stringValue("a");
        [Tooltip("grammar")]
        public stringValue grammar_theArticle = new stringValue("the");
        [Tooltip("grammar")]
        public stringValue grammar_thisArticle = new stringValue("this");
        [Tooltip("true if producing hallucinations (ftm when eaten)")]
        public boolValue hallucinogen = new boolValue(false);
        [Tooltip("true if human (even dead or partial)")]
        public boolValue human = new boolValue(false);
        [Tooltip("true if made by human (or aliens or anything like that... i.e. axe)")]
        public boolValue human_made = new boolValue(false);
        [Tooltip("police will not like you if you have it (i.e. shell_powder, but not all drugs)")]
        public boolValue illegal = new boolValue(false);
        [Tooltip("default")]
        public intValue internal_ownerId = new intValue(0, false);
        [Tooltip("open similar locks (i.e 000 or 010 or 110 etc)")]
        public stringValue key_shape = new stringValue("(noshape)");
        [Tooltip("anything that can be used as a tool for cooking (oven, tureen, fork, etc but not the food itself)")]
        public boolValue kitchen_tool = new boolValue(false);
        [Tooltip("spoken name of the item")]
        public stringValue label = new stringValue("ItemName");
        [Tooltip("actual hidden name (unused ftm)")]
        public stringValue label_true = new stringValue("ItemName");
        [Tooltip("true if liquid, false if contains liquid among other things (i.e water_coat:true)")]
        public boolValue liquid = new boolValue(false);
        [Tooltip("true if we can put something liquid in it (i.e. true for bucket, tureen, cup, syringe)")]
        public boolValue liquid_container = new boolValue(false);
        [Tooltip("has magic properties (wand, potion, etc)")]
        public boolValue magic = new boolValue(false);
        [Tooltip("can attract ferromagnetic items")]
        public boolValue magnet = new boolValue(false);
        [Tooltip("true if you can repair the cart with it (i.e. screwdriver:true, magic_wand:false)")]
        public boolValue mechanic_tool = new boolValue(false);
        [Tooltip("can cure (if eaten ftm, false for toothbrush or syringe, true for toothpaste)")]
        public boolValue medicine = new boolValue(false);
        [Tooltip("made of metal (among other things)")]
        public boolValue metallic = new boolValue(false);
        [Tooltip("true for viola, udu, etc")]
        public boolValue music_instrument = new boolValue(false);
        [Tooltip("is a powder (i.e. floor, shell powder, etc)")]
        public boolValue powder = new boolValue(false);
        /// <summary>
        /// price starts at 10, the only float attribute here given a nonzero first argument.
        /// </summary>
        [Tooltip("false if can't be sold (typically axe:5)")]
        public floatValue price = new floatValue(10, useRange: false);
        [Tooltip("can be used to cut things")]
        public boolValue sharp = new boolValue(false);
        [Tooltip("from -1 to 1 (i.e. used in cooking)")]
        public floatValue smell = new floatValue(0);
        [Tooltip("if checked, the player would not randomly get that item (i.e baby hybrid fester)")]
        public boolValue specific = new boolValue(false);
        [Tooltip("for animals : max speed in km/h")]
        public floatValue speed = new floatValue(0);
        [Tooltip("original template name")]
        public stringValue template = new stringValue("TemplateName");
        [Tooltip("poison, causes death (when eaten ftm)")]
        public boolValue toxic = new boolValue(false);
        [Tooltip("true for battle weapons (axe, sword,...) but not poison")]
        public boolValue weapon = new boolValue(false);
        [Tooltip("in kg")]
        public floatValue weight = new floatValue(0, useRange: false);
        [Tooltip("made of wood (among other things, i.e. axe, not paper)")]
        public boolValue wooden = new boolValue(false);

        
        /// <summary>
        /// Field initializers above run as part of this constructor, so a new instance holds these
        /// starting values until Unity loads serialized data over them.
        /// </summary>
        public ItemTemplate() { }
        

        /// <summary>
        /// Copies each wrapped attribute field into _table, one EditAttribute call per field, in
        /// the same alphabetical key order as ItemHelper. Nothing ties a key to its field but the
        /// string, so adding an attribute means a field, a line here, an ItemHelper property with
        /// path "attributes.&lt;key&gt;" and a rewrite in CleanExpression; a misspelled key here
        /// stores the value under a name no getter reads.
        /// </summary>
        public override void FillAttributes(AttributeTable _table)
        {

            // The value passed is whatever the wrapper's GetValue returns; this method adds no
            // range or type check of its own.
            _table.EditAttribute("addictive", addictive.GetValue());
            _table.EditAttribute("alcoholic", alcoholic.GetValue());
            _table.EditAttribute("alive", alive.GetValue());
            _table.EditAttribute("art_material", art_material.GetValue());
            _table.EditAttribute("attractiveness", attractiveness.GetValue());
            _table.EditAttribute("brightness", brightness.GetValue());
            _table.EditAttribute("burn", burn.GetValue());
            _table.EditAttribute("ceramic", ceramic.GetValue());
            _table.EditAttribute("climbing", climbing.GetValue());
            _table.EditAttribute("cloths", cloths.GetValue());
            _table.EditAttribute("description", description.GetValue());
            _table.EditAttribute("digging", digging.GetValue());
            _table.EditAttribute("edible", edible.GetValue());
            _table.EditAttribute("electric_charge", electric_charge.GetValue());
            _table.EditAttribute("electric_powered", electric_powered.GetValue());
            _table.EditAttribute("electric_produce", electric_produce.GetValue());
            _table.EditAttribute("fauna", fauna.GetValue());
            _table.EditAttribute("ferromagnetic", ferromagnetic.GetValue());
            _table.EditAttribute("fire_produce", fire_produce.GetValue());
            _table.EditAttribute("flora", flora.GetValue());
            _table.EditAttribute("grammar_aArticle", grammar_aArticle.GetValue());
            _table.EditAttribute("grammar_standardArticle", grammar_standardArticle.GetValue());
            _table.EditAttribute("grammar_theArticle", grammar_theArticle.GetValue());
            _table.EditAttribute("grammar_thisArticle", grammar_thisArticle.GetValue());
            _table.EditAttribute("hallucinogen", hallucinogen.GetValue());
            _table.EditAttribute("human", human.GetValue());
            _table.EditAttribute("human_made", human_made.GetValue());
            _table.EditAttribute("illegal", illegal.GetValue());
            _table.EditAttribute("internal_ownerId", internal_ownerId.GetValue());
            _table.EditAttribute("key_shape", key_shape.GetValue());
            _table.EditAttribute("kitchen_tool", kitchen_tool.GetValue());
            _table.EditAttribute("label", label.GetValue());
            _table.EditAttribute("label_true", label_true.GetValue());
            _table.EditAttribute("liquid", liquid.GetValue());
            _table.EditAttribute("liquid_container", liquid_container.GetValue());
            _table.EditAttribute("magic", magic.GetValue());
            _table.EditAttribute("magnet", magnet.GetValue());
            _table.EditAttribute("mechanic_tool", mechanic_tool.GetValue());
            _table.EditAttribute("medicine", medicine.GetValue());
            _table.EditAttribute("metallic", metallic.GetValue());
            _table.EditAttribute("music_instrument", music_instrument.GetValue());
            _table.EditAttribute("powder", powder.GetValue());
            _table.EditAttribute("price", price.GetValue());
            _table.EditAttribute("sharp", sharp.GetValue());
            _table.EditAttribute("smell", smell.GetValue());
            _table.EditAttribute("specific", specific.GetValue());
            _table.EditAttribute("speed", speed.GetValue());
            _table.EditAttribute("template", template.GetValue());
            _table.EditAttribute("toxic", toxic.GetValue());
            _table.EditAttribute("weapon", weapon.GetValue());
            _table.EditAttribute("weight", weight.GetValue());
            _table.EditAttribute("wooden", wooden.GetValue());
        }

        /// <summary>
        /// Returns the Unity object name, which for an asset is its file name without extension; it
        /// is separate from the label and template attributes.
        /// </summary>
        public string GetName()
        {
            return name;
        }

    }

    /// <summary>
    /// Static accessor for one item's attributes at a time. Every property reads from queriedItem,
    /// so the caller must assign it before reading, and code that switches items between the
    /// assignment and the reads gets the new item's values. Property names match the FillAttributes
    /// keys and the CleanExpression targets.
    /// </summary>
    public static class ItemHelper
    {
        /// <summary>
        /// Shared by every getter below; while it is null each of them throws
        /// NullReferenceException.
        /// </summary>
        public static AttributeDatabase queriedItem;

        /// <summary>
        /// Each getter unboxes the object the path lookup returns: a stored null gives null, a
        /// boxed bool gives its value, and a value of any other type throws InvalidCastException.
        /// For example a float stored under addictive would throw here, so the database must hold
        /// the type shown in the property signature.
        /// </summary>
        public static bool? addictive
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.addictive"); }
        }
        public static bool? alcoholic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.alcoholic"); }
        }
        public static bool? alive
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.alive"); }
        }
        /// <summary>
        /// Unboxing to int? needs an exact boxed int; a float or long stored under art_material
        /// throws instead of converting.
        /// </summary>
        public static int? art_material
        {
            get { return (int?)queriedItem.GetValueFromPath("attributes.art_material"); }
        }
        /// <summary>
        /// float? getters likewise need a boxed float; a double or int stored under attractiveness
        /// throws rather than converting.
        /// </summary>
        public static float? attractiveness
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.attractiveness"); }
        }
        public static float? brightness
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.brightness"); }
        }
        public static float? burn
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.burn"); }
        }
        public static bool? ceramic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.ceramic"); }
        }
        public static bool? climbing
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.climbing"); }
        }
        public static bool? cloths
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.cloths"); }
        }
        /// <summary>
        /// string getters use a reference cast: null passes through, and any non-string value
        /// throws InvalidCastException.
        /// </summary>
        public static string description
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.description"); }
        }
        public static bool? digging
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.digging"); }
        }
        public static float? edible
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.edible"); }
        }
        public static float? electric_charge
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.electric_charge"); }
        }
        public static bool? electric_powered
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.electric_powered"); }
        }
        public static bool? electric_produce
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.electric_produce"); }
        }
        public static bool? fauna
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.fauna"); }
        }
        public static bool? ferromagnetic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.ferromagnetic"); }
        }
        public static bool? fire_produce
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.fire_produce"); }
        }
        public static bool? flora
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.flora"); }
        }
        public static string grammar_aArticle
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.grammar_aArticle"); }
        }
        public static string grammar_standardArticle
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.grammar_standardArticle"); }
        }
        public static string grammar_theArticle
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.grammar_theArticle"); }
        }
        public static string grammar_thisArticle
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.grammar_thisArticle"); }
        }
        public static bool? hallucinogen
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.hallucinogen"); }
        }
        public static bool? human
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.human"); }
        }
        public static bool? human_made
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.human_made"); }
        }
        public static bool? illegal
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.illegal"); }
        }
        /// <summary>
        /// Reads the same int that FillAttributes wrote from the internal_ownerId field, through
        /// the same path scheme as every other getter.
        /// </summary>
        public static int? internal_ownerId
        {
            get { return (int?)queriedItem.GetValueFromPath("attributes.internal_ownerId"); }
        }
        public static string key_shape
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.key_shape"); }
        }
        public static bool? kitchen_tool
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.kitchen_tool"); }
        }
        public static string label
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.label"); }
        }
        public static string label_true
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.label_true"); }
        }
        public static bool? liquid
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.liquid"); }
        }
        public static bool? liquid_container
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.liquid_container"); }
        }
        public static bool? magic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.magic"); }
        }
        public static bool? magnet
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.magnet"); }
        }
        public static bool? mechanic_tool
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.mechanic_tool"); }
        }
        public static bool? medicine
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.medicine"); }
        }
        public static bool? metallic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.metallic"); }
        }
        public static bool? music_instrument
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.music_instrument"); }
        }
        public static bool? powder
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.powder"); }
        }
        public static float? price
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.price"); }
        }
        public static bool? sharp
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.sharp"); }
        }
        public static float? smell
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.smell"); }
        }
        public static bool? specific
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.specific"); }
        }
        public static float? speed
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.speed"); }
        }
        /// <summary>
        /// Returns the stored template string, set by FillAttributes from the template field, not
        /// from GetName.
        /// </summary>
        public static string template
        {
            get { return (string)queriedItem.GetValueFromPath("attributes.template"); }
        }
        public static bool? toxic
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.toxic"); }
        }
        public static bool? weapon
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.weapon"); }
        }
        public static float? weight
        {
            get { return (float?)queriedItem.GetValueFromPath("attributes.weight"); }
        }
        public static bool? wooden
        {
            get { return (bool?)queriedItem.GetValueFromPath("attributes.wooden"); }
        }
        /// <summary>
        /// Rewrites bare attribute names in a condition expression into ItemHelper property reads,
        /// so the expression can be evaluated against queriedItem. Matching is plain substring
        /// replacement, and each Replace runs on the text left by the replaces before it; the names
        /// found inside a longer one (human, label, liquid, magnet) match whole words only.
        /// </summary>
        public static string CleanExpression(string s)
        {
            // The inserted prefix ItemHelper. contains none of the listed names, so only a name
            // nested in another name, as magnet is in ferromagnetic, can be hit a second time.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s);

            // string substitution for each expression (addictive, alcoholic, alive, etc)
            sb.Replace("addictive", "ItemHelper.addictive");         
            // Worked example: "alcoholic && !toxic" becomes "ItemHelper.alcoholic && !toxic" after
            // this line and "ItemHelper.alcoholic && !ItemHelper.toxic" once the toxic line has
            // run.
            sb.Replace("alcoholic", "ItemHelper.alcoholic");         
            sb.Replace("alive", "ItemHelper.alive");         
            sb.Replace("art_material", "ItemHelper.art_material");         
            sb.Replace("attractiveness", "ItemHelper.attractiveness");         
            sb.Replace("brightness", "ItemHelper.brightness");         
            // Plain Replace matches inside any text, so these names must appear in the expression
            // only as attribute references: burn inside another word or a quoted string is
            // rewritten as well.
            sb.Replace("burn", "ItemHelper.burn");         
            sb.Replace("ceramic", "ItemHelper.ceramic");         
            sb.Replace("climbing", "ItemHelper.climbing");         
            sb.Replace("cloths", "ItemHelper.cloths");         
            sb.Replace("description", "ItemHelper.description");         
            sb.Replace("digging", "ItemHelper.digging");         
            sb.Replace("edible", "ItemHelper.edible");         
            // The three electric_ names share a start but none contains another, so their plain
            // Replace calls cannot overlap.
            sb.Replace("electric_charge", "ItemHelper.electric_charge");         
            sb.Replace("electric_powered", "ItemHelper.electric_powered");         
            sb.Replace("electric_produce", "ItemHelper.electric_produce");         
            sb.Replace("fauna", "ItemHelper.fauna");         
            // ferromagnetic is rewritten before magnet, and ItemHelper.ferromagnetic still
            // contains magnet; a plain Replace of magnet later would turn it into
            // ItemHelper.ferroItemHelper.magnetic, hence the ReplaceWord call for magnet.
            sb.Replace("ferromagnetic", "ItemHelper.ferromagnetic");         
            sb.Replace("fire_produce", "ItemHelper.fire_produce");         
            sb.Replace("flora", "ItemHelper.flora");         
            // Each grammar_ name is a distinct full string, so the order among these four lines
            // does not change the result.
            sb.Replace("grammar_aArticle", "ItemHelper.grammar_aArticle");         
            sb.Replace("grammar_standardArticle", "ItemHelper.grammar_standardArticle");         
            sb.Replace("grammar_theArticle", "ItemHelper.grammar_theArticle");         
            sb.Replace("grammar_thisArticle", "ItemHelper.grammar_thisArticle");         
            sb.Replace("hallucinogen", "ItemHelper.hallucinogen");         
            // human must not use plain Replace: on "human_made" that would give
            // "ItemHelper.human_made", and the next line would then produce
            // "ItemHelper.ItemHelper.human_made".
            QueryHelper.ReplaceWord(sb, "human", "ItemHelper.human");         
            sb.Replace("human_made", "ItemHelper.human_made");         
            sb.Replace("illegal", "ItemHelper.illegal");         
            sb.Replace("internal_ownerId", "ItemHelper.internal_ownerId");         
            sb.Replace("key_shape", "ItemHelper.key_shape");         
            sb.Replace("kitchen_tool", "ItemHelper.kitchen_tool");         
            // label_true and liquid_container, each rewritten on the line after its short name,
            // contain label and liquid, so both short names take the same word-only call as human.
            QueryHelper.ReplaceWord(sb, "label", "ItemHelper.label");         
            sb.Replace("label_true", "ItemHelper.label_true");         
            QueryHelper.ReplaceWord(sb, "liquid", "ItemHelper.liquid");         
            sb.Replace("liquid_container", "ItemHelper.liquid_container");         
            sb.Replace("magic", "ItemHelper.magic");         
            QueryHelper.ReplaceWord(sb, "magnet", "ItemHelper.magnet");         
            sb.Replace("mechanic_tool", "ItemHelper.mechanic_tool");         
            sb.Replace("medicine", "ItemHelper.medicine");         
            sb.Replace("metallic", "ItemHelper.metallic");         
            sb.Replace("music_instrument", "ItemHelper.music_instrument");         
            sb.Replace("powder", "ItemHelper.powder");         
            sb.Replace("price", "ItemHelper.price");         
            sb.Replace("sharp", "ItemHelper.sharp");         
            sb.Replace("smell", "ItemHelper.smell");         
            sb.Replace("specific", "ItemHelper.specific");         
            // specific and speed share a start but neither contains the other, so plain Replace is
            // enough for both.
            sb.Replace("speed", "ItemHelper.speed");         
            // template here rewrites only item expressions; LocationHelper.CleanExpression maps
            // the same word to LocationHelper.template.
            sb.Replace("template", "ItemHelper.template");         
            sb.Replace("toxic", "ItemHelper.toxic");         
            sb.Replace("weapon", "ItemHelper.weapon");         
            sb.Replace("weight", "ItemHelper.weight");         
            sb.Replace("wooden", "ItemHelper.wooden");         

            // The text is only rewritten, not checked; names not listed above are left as they
            // were.
            return sb.ToString();
        }
    }
}
