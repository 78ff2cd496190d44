/*
 * The start: does the loader's part and the game's part around the mod, as nothing else runs them
 * here. It loads the plug-in, then plays one smolkr pen through the game stand-in: the player
 * opens the pen's slaughter task and sets "Females to keep", the pen culls, the pen is saved and
 * loaded into a new pen, and the first pen is destroyed. It prints what a player would see; the
 * mod's own log lines reach the console as the loader's do.
 */
using SandSailorStudio.UI;
using SmolkrPenGenderTargets;
using SSSGame;
using SSSGame.AI;
using SSSGame.UI;
using TMPro;
using UnityEngine;

var plugin = new Plugin();
plugin.Load();

// Three adult females, a female pup and four adult males, over a slaughter limit of 6.
var pen = new GameObject("SmolkrPen").AddComponent<AnimalPen>();
pen._slaughterTaskData.itemInfoQuantity.quantity = 6;
foreach (var (female, mature) in new[] { (true, true), (false, true), (true, true), (false, true), (true, false), (false, true), (true, true), (false, true) })
{
    pen.AddSmolkr(female, mature);
}
Console.WriteLine($"Pen: {pen._ownedPets.Count} smolkr, slaughter limit 6.");
Console.WriteLine($"Game's own choice with no target: {Describe(pen.GetSmolkrToSlaughter())}");

var panel = TaskDataPanel.Create();
panel.SetTaskData(pen._slaughterTaskData);
var row = panel.transform.Find("SPGT_FemalesToKeepRow");
if (row == null || !row.gameObject.activeSelf)
{
    Console.WriteLine("The slaughter task shows no \"Females to keep\" row.");
}
else
{
    var control = row.Find("QuantityControl").GetComponent<IncreaseDecreasePanel>();
    var title = row.Find("Title").GetComponent<TMP_Text>();
    Console.WriteLine($"Row opened: [{control.ValueText.text}] {title.text}");
    control.Increase();
    control.Increase();
    Console.WriteLine($"After + twice: [{control.ValueText.text}] {title.text}");
}

var victim = pen.GetSmolkrToSlaughter();
Console.WriteLine($"The pen slaughters: {Describe(victim)}");
if (victim != null)
{
    pen.OnPetDied(victim.GetComponent<Pet>());
}

var saved = pen.SerializeTaskData();
var loaded = new GameObject("LoadedPen").AddComponent<AnimalPen>();
loaded.DeserializeTaskData(saved);
panel.SetTaskData(loaded._slaughterTaskData);
var loadedRow = panel.transform.Find("SPGT_FemalesToKeepRow/QuantityControl");
Console.WriteLine($"Loaded pen: limit {loaded._slaughterTaskData.itemInfoQuantity.quantity}, row reads " +
    (loadedRow != null && loadedRow.gameObject.activeSelf ? loadedRow.GetComponent<IncreaseDecreasePanel>().ValueText.text : "(no row)"));

UnityEngine.Object.Destroy(pen.gameObject);
Console.WriteLine("First pen destroyed.");
plugin.Unload();

static string Describe(DomesticSmolkr? smolkr) => smolkr == null ? "none" : smolkr.isFemale ? "an adult female" : "an adult male";
