/*
 * Holds a scoreboard row's name, score and deaths texts and its victory image for other code to
 * fill in.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScoreboardRow : MonoBehaviour
{
  public Text Name;
  public Text Score;
  public Text Deaths;
  public Image Victory;
}
