/*
 * Defines an editor-created asset that holds a scripted player's dialog texts and a nested script
 * of per-turn settings. roundsConf holds ScriptablePlayerTurnConf entries, and each of those holds
 * ScriptablePlayerRoundConf entries. Each inner entry can force a decision (a list of event types,
 * each paired with a bid) and a table roll, and can switch its two dialogs on or off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Game;

[CreateAssetMenu(menuName = "Perudo/Scriptable Player Data")]
public class ScriptablePlayerConf : ScriptableObject
{
    [Header("Welcome Dialog")]
    [TextArea(3, 10)]
    public string welcomeDialog;
    [Header("Palafico Dialog")]
    [TextArea(3, 10)]
    public string palaficoDialog;
    [Header("2 Players Dialog")]
    [TextArea(3, 10)]
    public string twoPlayerWinDialog;
    [TextArea(3, 10)]
    public string twoPlayerLoseDialog;
    [Header("End Dialog")]
    [TextArea(3, 10)]
    public string endWinDialog;
    [TextArea(3, 10)]
    public string endLoseDialog;


    /// <summary>
    /// The outer index runs over ScriptablePlayerTurnConf entries, and the inner turnsConf index
    /// runs over ScriptablePlayerRoundConf entries.
    /// </summary>
    public ScriptablePlayerTurnConf[] roundsConf;
}

[Serializable]
public class ScriptablePlayerTurnConf
{
    public ScriptablePlayerRoundConf[] turnsConf;
}

[Serializable]
public class GameEventConf
{
    public GameEventType decisionEventType;
    public BidEvent bidEvent;
}

[Serializable]
public class ScriptablePlayerRoundConf
{
    [Header("Decision")]
    public bool decisionIsForced;
    public List<GameEventConf> gameEventConf;

    [Header("Roll")]
    public bool rollIsForced;
    public TableRoll tableRoll;

    [Header("Dialog")]
    public bool showDecisionDialog;
    [TextArea(3, 10)]
    public string decisionDialog;
    public bool showRollDialog;
    [TextArea(3, 10)]
    public string rollDialog;
}
