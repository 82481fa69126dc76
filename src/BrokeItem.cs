using UnityEngine;
/// <summary>
/// 物体破损后替换的物品
/// Object replaced after damage
/// </summary>
public class BrokeItem : MonoBehaviour
{
}
