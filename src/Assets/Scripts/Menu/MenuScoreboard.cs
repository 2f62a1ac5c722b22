/*
 * Builds the scoreboard rows when the view awakes. Any rows from an earlier scoreboard are
 * destroyed first. Submitting exits to the main menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuScoreboard : MonoBehaviour, ISubmitHandler {
    [SerializeField] GameObject _list, _rowPrefab;

    private void Awake() {
        var players = FindObjectsOfType<BasePlayerInfo>();

        foreach (var prevRow in FindObjectsOfType<MenuScoreboardRow>()) {
            Destroy(prevRow.gameObject);
        }

        // Winners come first, since false sorts before true, and then players by kill count from
        // highest down; at most six rows. A winner with 2 kills comes before a loser with 5.
        var winners = players.OrderBy(p => !p.Winner).ThenBy(p => -p.KillCount).Take(6);

        foreach (var player in winners) {
            var instance = Instantiate(_rowPrefab);
            instance.transform.SetParent(_list.transform);

            var row = instance.GetComponent<MenuScoreboardRow>();
            row.Name.text = player.name;
            row.Score.text = player.KillCount.ToString();
            row.Deaths.text = player.DeathCount.ToString();
            row.Victory.enabled = player.Winner;
        }
    }

    public void OnSubmit(BaseEventData eventData) {
        GetComponentInParent<MainCanvas>().ExitToMenu();
    }
}
