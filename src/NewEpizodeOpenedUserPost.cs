/*
 * Builds the social post that announces a newly opened episode: a randomly chosen localized text
 * plus one image picked by the player's current episode name. The constructor reads the current
 * episode from the PC user-data manager, so that manager must be registered with the component
 * provider before a post is created.
 */
using System.Collections.Generic;
using SocialClientModule;
using Assets.scripts.JewelBay.Components;
using Assets.Modules.utils.singletone;

public class NewEpizodeOpenedUserPost : UserPagePost
{

    /// <summary>
    /// Fills the text and images fields inside the constructor, so a post is complete as soon as it
    /// is created and needs no further calls before it is handed to a social service.
    /// </summary>
    public NewEpizodeOpenedUserPost(string networkTag)
    {
        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        // The direct cast throws InvalidCastException if the user-data manager is of another type.
        PCGEUserDataManger dataManager = (PCGEUserDataManger)geManager.getUserDataManager();
        // This episode name is the key into epizodeImages below.
        var currEpisode = dataManager.GetCurrentUseEpisode().Name;
        // Variations of one localization key; one of them becomes the post text.
        var validTitles = LocalizationHelper.GetVariations("social_open_new_episode_win");
        {
            // Random.Range with integer bounds excludes the upper bound, so the index runs from 0
            // to Count - 1; with three variations it is 0, 1 or 2.
            text = validTitles[UnityEngine.Random.Range(0, validTitles.Count)];
            images = new List<AppImageLink>();
            // The indexer throws KeyNotFoundException for an episode name that is not in the
            // table, and the lookup is case-sensitive. The link's second argument is left empty.
            images.Add(new AppImageLink(epizodeImages[currEpisode], string.Empty));
        }
    }
    /// <summary>
    /// Static and read-only, so one table, built when the type is first used, serves every post. It
    /// has 101 entries, keyed epizode2 through epizode102, and each maps to an image identifier
    /// string that is passed through unchanged. A name must match the "epizode" spelling exactly,
    /// and an episode outside 2 to 102 has no entry.
    /// </summary>
    static readonly Dictionary<string, string> epizodeImages = new Dictionary<string, string>()
        {
            {"epizode2", "photo-120164564_409618900"},
            {"epizode3", "photo-120164564_409618901"},
            {"epizode4", "photo-120164564_409618903"},
            {"epizode5", "photo-120164564_409618904"},
            {"epizode6", "photo-120164564_409618905"},
            {"epizode7", "photo-120164564_409618906"},
            {"epizode8", "photo-120164564_409618907"},
            {"epizode9", "photo-120164564_409618908"},
            {"epizode10", "photo-120164564_409618909"},
            {"epizode11", "photo-120164564_409618910"},
            {"epizode12", "photo-120164564_409618911"},
            {"epizode13", "photo-120164564_409618912"},
            {"epizode14", "photo-120164564_409618913"},
            {"epizode15", "photo-120164564_409618914"},
            {"epizode16", "photo-120164564_409618916"},
            {"epizode17", "photo-120164564_409618918"},
            {"epizode18", "photo-120164564_409618919"},
            {"epizode19", "photo-120164564_409618920"},
            {"epizode20", "photo-120164564_409618922"},
            {"epizode21", "photo-120164564_409618923"},
            {"epizode22", "photo-120164564_409618925"},
            {"epizode23", "photo-120164564_409618926"},
            {"epizode24", "photo-120164564_409618927"},
            {"epizode25", "photo-120164564_409618928"},
            {"epizode26", "photo-120164564_409618930"},
            {"epizode27", "photo-120164564_409618931"},
            {"epizode28", "photo-120164564_409618932"},
            {"epizode29", "photo-120164564_409618933"},
            {"epizode30", "photo-120164564_409618934"},
            {"epizode31", "photo-120164564_409618935"},
            {"epizode32", "photo-120164564_409618937"},
            {"epizode33", "photo-120164564_409618938"},
            {"epizode34", "photo-120164564_409618939"},
            {"epizode35", "photo-120164564_409618940"},
            {"epizode36", "photo-120164564_409618941"},
            {"epizode37", "photo-120164564_409618942"},
            {"epizode38", "photo-120164564_409618943"},
            {"epizode39", "photo-120164564_409618944"},
            {"epizode40", "photo-120164564_409618946"},
            {"epizode41", "photo-120164564_409618947"},
            {"epizode42", "photo-120164564_409618948"},
            {"epizode43", "photo-120164564_409618984"},
            {"epizode44", "photo-120164564_409618985"},
            {"epizode45", "photo-120164564_409618986"},
            {"epizode46", "photo-120164564_409618989"},
            {"epizode47", "photo-120164564_409618990"},
            {"epizode48", "photo-120164564_409618991"},
            {"epizode49", "photo-120164564_409618992"},
            {"epizode50", "photo-120164564_409618993"},
            {"epizode51", "photo-120164564_409618994"},
            {"epizode52", "photo-120164564_409618996"},
            {"epizode53", "photo-120164564_409618997"},
            {"epizode54", "photo-120164564_409618999"},
            {"epizode55", "photo-120164564_409619000"},
            {"epizode56", "photo-120164564_409619001"},
            {"epizode57", "photo-120164564_409619002"},
            {"epizode58", "photo-120164564_409619003"},
            {"epizode59", "photo-120164564_409619004"},
            {"epizode60", "photo-120164564_409619005"},
            {"epizode61", "photo-120164564_409619006"},
            {"epizode62", "photo-120164564_409619007"},
            {"epizode63", "photo-120164564_409619008"},
            {"epizode64", "photo-120164564_409619010"},
            {"epizode65", "photo-120164564_409619012"},
            {"epizode66", "photo-120164564_409619014"},
            {"epizode67", "photo-120164564_409619021"},
            {"epizode68", "photo-120164564_409619022"},
            {"epizode69", "photo-120164564_409619023"},
            {"epizode70", "photo-120164564_409619026"},
            {"epizode71", "photo-120164564_409619028"},
            {"epizode72", "photo-120164564_409619032"},
            {"epizode73", "photo-120164564_409619034"},
            {"epizode74", "photo-120164564_409619043"},
            {"epizode75", "photo-120164564_409619049"},
            {"epizode76", "photo-120164564_409619054"},
            {"epizode77", "photo-120164564_409619064"},
            {"epizode78", "photo-120164564_409619069"},
            {"epizode79", "photo-120164564_409619073"},
            {"epizode80", "photo-120164564_409619077"},
            {"epizode81", "photo-120164564_409619081"},
            {"epizode82", "photo-120164564_409619084"},
            {"epizode83", "photo-120164564_409619085"},
            {"epizode84", "photo-120164564_409619088"},
            {"epizode85", "photo-120164564_409619091"},
            {"epizode86", "photo-120164564_409619093"},
            {"epizode87", "photo-120164564_409619096"},
            {"epizode88", "photo-120164564_409619102"},
            {"epizode89", "photo-120164564_409619105"},
            {"epizode90", "photo-120164564_409619108"},
            {"epizode91", "photo-120164564_409619111"},
            {"epizode92", "photo-120164564_409619114"},
            {"epizode93", "photo-120164564_409619117"},
            {"epizode94", "photo-120164564_409619193"},
            {"epizode95", "photo-120164564_409619195"},
            {"epizode96", "photo-120164564_409619196"},
            {"epizode97", "photo-120164564_409619198"},
            {"epizode98", "photo-120164564_409619199"},
            {"epizode99", "photo-120164564_409619200"},
            {"epizode100", "photo-120164564_409619202"},
            {"epizode101", "photo-120164564_409619205"},
            {"epizode102", "photo-120164564_409619206"}
        };
}
