/*
 * Tags a scene object with the language it stands for.
 */
using UnityEngine;

public class LanguageItem : MonoBehaviour {
	public CIGEnums.ELanguage language;
}
