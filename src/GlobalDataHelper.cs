/*
 * Returns true only when Mainframe's global data reference, its Object and its Runner all exist,
 * checking them in that order so a missing parent returns false before its members are read.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fusion;
using Cysharp.Threading.Tasks;

public static class GlobalDataHelper
{
    //-------------------------------
    // 检查是不是联网
    //-------------------------------
    public static bool IsGlobalDataValid()
    {
        if (!Mainframe.code.M_GlobalData)
        {
            return false;
        }
        if (!Mainframe.code.M_GlobalData.Object)
        {
            return false;
        }
        if (!Mainframe.code.M_GlobalData.Runner)
        {
            return false;
        }
        return true;
    }
}
