/*
 * Carries the result text of a finished game together with its game id.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;
using com.belvaro;
public class EndGameReturn
{
    public string result; //end of game result
    public int gameid;
};
