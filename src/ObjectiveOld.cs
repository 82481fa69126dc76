/*
 * Drives one objective in a chain. Awake hides its follow-up objectives and shows its children.
 * Start waits before adding the first description line to the combat UI, then CS checks the
 * objective once a second. Completion greys the text and activates the follow-ups, failure turns
 * it red, and either way the checks stop and this object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveOld : MonoBehaviour
{
    public bool isWinningCondition;
    public bool completeOnStart;
    public bool optional = false; //可选任务
    public bool arrive; //do not need to keep alive the target, we just need the player to arrive only
    public Transform[] keepAlive;
    public int timelimit;
    public Transform[] nextObjectives; //complete later, activate future objectives
    public string[] description;
    [HideInInspector] public Transform objectiveTextPrefab;
    public Transform moveto;

    private void Awake()
    {

        if (nextObjectives.Length != 0) //有东西才消失
        {
            foreach (var objective in nextObjectives)
            {
                if(objective) objective.gameObject.SetActive(false);
            }
        }

        if (transform.childCount > 0)
        {
            foreach (Transform objective in transform)
            {
                // Children are shown after nextObjectives are hidden, so a child listed in both
                // ends up active.
                if(objective) objective.gameObject.SetActive(true);
            }
        }
    
    }

    void Start()
    {
        if (optional)
        {
            // Optional objectives wait 6 s instead of 1 s before appearing in the UI and starting
            // checks.
            Invoke("Initiate",6f);
        }
        else
        {
            Invoke("Initiate",1); //延时1s,等待其他Awake和Start先执行
        }
        
    }

    void Initiate()
    {
        //加到UI

        if(description.Length!=0)
        {
            objectiveTextPrefab = Instantiate(Global.code.uiCombat.objectivePrefab);
            objectiveTextPrefab.SetParent(Global.code.uiCombat.objectiveGroup);
            objectiveTextPrefab.localScale = Vector3.one;
            // Only the first description entry is ever shown.
            objectiveTextPrefab.GetChild(0).GetComponent<Text>().text = description[0];
        }
        
        InvokeRepeating("CS",1,1);
    }

    void CS()
    {
        //持续检查有没有完成，1s一次
        if(completeOnStart){ //激活即完成
            Complete();
        }else{
            bool win = true;
            bool fail = false;
            // With arrive set, the player must be within 7 units. Without arrive or keepAlive, win
            // stays true and the objective completes on its first check.
            if (arrive && Vector3.Distance(transform.position, FPSPlayer.code.transform.position) > 7) //转换为传送进入判定依据
                win = false;

            // Any keepAlive entry forces win to false, so such an objective can only fail, which
            // happens once a target is tagged "D". Null entries are skipped.
            if(keepAlive.Length!=0){ //need protect,任一个失败算失败
                win = false;
                foreach(var k in keepAlive){
                    if(k && k.tag == "D"){
                        fail = true;
                    }
                }
            }
            
            if(win){
                Complete();
            }
            
            if(fail){
                Fail();
            }
        }

        
        

    }

    void Fail(){
        CancelInvoke("CS");
        if(objectiveTextPrefab){
            objectiveTextPrefab.GetChild(0).GetComponent<Text>().color = Color.red;
        }
        gameObject.SetActive(false);
    }
    void Complete(){ //finish
        CancelInvoke("CS");
        if(nextObjectives.Length!=0){ //有东西才消失
            foreach(var objective in nextObjectives){
                if(objective) objective.gameObject.SetActive(true);
            }
        }
        if(objectiveTextPrefab){
            objectiveTextPrefab.GetChild(0).GetComponent<Text>().color = Color.grey;
            
        }
        gameObject.SetActive(false);
    
    }
}
