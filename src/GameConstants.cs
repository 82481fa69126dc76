/*
 * Game-wide constants and static helpers: a frame count, a table-string stub, a ground-height
 * lookup by raycast, a null assertion, quitting, and three mutable global flags any code can read
 * or set.
 */
using UnityEngine;
public class GameConstants
{
    public const int FRAME_COUNT = 10;//渲染帧数10帧

    
    public static string GetSysTableString(int sysTipsID, params object[] args)
    {
        Debug.LogError("此处应读表 获得对应notice");
        return string.Format("",args);
    }

    public static float RaycastHitGetY(float posX,float posZ)
    {
        RaycastHit h;
        // Casts down from height 500 with unlimited range, since Raycast normalizes the direction;
        // a miss yields 0.
        if (Physics.Raycast(new Vector3(posX,500,posZ),new Vector3(0,-90,0),out h))
        {
           return h.point.y;
        }
        Debug.Log("出生点y点错误，阻断性bug");
        return 0f;
    }
    


    public static void Assert(object _obj,string msg = "该对象为空")
    {
        if (_obj == null)
        {
            throw new System.Exception("[Error] " + msg);
        }
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public static void Quit()
    {
        Application.Quit();
    }

    public static bool IsShowCurse = false;
    public static bool IsCanShoot = true;
    public static bool CanKey = true;
}
