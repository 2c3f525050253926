/*
 * Defines an editor-created tutorial asset. It holds four integers named for dudo and calza round
 * and turn availability, the dialog texts, and nested roundsConf → turnsConf entries. Each inner
 * entry can force a table roll and switches its decision and roll dialogs on or off, with a
 * calzaDialog flag alongside; unlike ScriptablePlayerRoundConf, it has no forced decision.
 */
using UnityEngine;
using System;
using TorveLix.Perudo.Game;

[CreateAssetMenu(menuName = "Perudo/Tuto Player Data")]
public class TutoPlayerConf : ScriptableObject
{
    public int dudoRoundAvailability;
    public int dudoTurnAvailability;
    public int calzaRoundAvailability;
    public int calzaTurnAvailability;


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


    public TutoPlayerTurnConf[] roundsConf;
}

[Serializable]
public class TutoPlayerTurnConf
{
    public TutoPlayerRoundConf[] turnsConf;
}
[Serializable]
public class TutoPlayerRoundConf
{
    [Header("Roll")]
    public bool rollIsForced;
    public TableRoll tableRoll;
    

    [Header("Dialog")]
    public bool showDecisionDialog;
    public bool calzaDialog;
    [TextArea(3, 10)]
    public string decisionDialog;
    public bool showRollDialog;
    [TextArea(3, 10)]
    public string rollDialog;
}
