// Stand-in for the game's own classes that host RenlaLin: the ship terminal, its nodes and
// keywords, the moons and the round. Plain: the terminal only shows the nodes it is given.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Terminal
{
    public TMP_InputField screenText;
    public TerminalNodesList terminalNodes;
    public SelectableLevel[] moonsCatalogueList;
    public TerminalNode currentNode;

    /// <summary>
    /// The page's text as shown. This host writes its pages ready to show, with no placeholders.
    /// </summary>
    private string TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        return modifiedDisplayText;
    }

    /// <summary>
    /// Shows the node. This host keeps no credits, so every node is affordable.
    /// </summary>
    private void LoadNewNodeIfAffordable(TerminalNode node)
    {
        currentNode = node;
        screenText.text = node.displayText;
    }
}

public class TerminalNodesList
{
    public List<TerminalNode> terminalNodes = new List<TerminalNode>();
    public List<TerminalNode> specialNodes = new List<TerminalNode>();
    public TerminalKeyword[] allKeywords;
}

public class TerminalNode
{
    public string displayText;
    public int itemCost;
    public int buyRerouteToMoon = -1;
    public bool isConfirmationNode;
    public CompatibleNoun[] terminalOptions;
}

public class TerminalKeyword
{
    public string word;
    public CompatibleNoun[] compatibleNouns;
    public TerminalNode specialKeywordResult;
}

public class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
}

public enum LevelWeatherType
{
    None = -1,
    DustClouds,
    Rainy,
    Stormy,
    Foggy,
    Flooded,
    Eclipsed,
    Tornado,
    MeteorShower
}

public class StartOfRound
{
    public static StartOfRound Instance;

    public SelectableLevel[] levels;
}
