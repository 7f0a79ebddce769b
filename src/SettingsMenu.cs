/*
 * Adds no behaviour; it works exactly as a plain Menu.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingsMenu : Menu
{
	
}
