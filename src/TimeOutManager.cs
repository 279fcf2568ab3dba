/*
 * Runs one-shot timeout callbacks. ProduceUnit pairs a callback with a started TimeSwitch and
 * queues it, and Update polls every queued unit each frame. A unit whose switch has arrived fires
 * its callback once and leaves the list, while RestTimeUnit cancels a pending unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeOutManager : Singleton<TimeOutManager> {

    TimeSwitch timeSwitch;

    public delegate void TimeOutCallBack();

    public TimeOutCallBack callBack;

    private bool isInit = false;

    void Update()
    {
        CheckTimeOut();
    }


    /// <summary>
    /// 检查并且进行超时回调
    /// </summary>
    void CheckTimeOut()
    {
        if(unitList.Count == 0)
        {
            return;
        }

        // Walking backwards lets units be removed mid-loop without skipping any; the bounds check
        // covers a callback that cancels other units and shrinks the list. Units a callback adds
        // land past i and are first checked next frame.
        for(int i = unitList.Count -  1; i >= 0;--i)
        {
            if(i >= unitList.Count)
            {
                continue;
            }
            TimeSwitchUnit unit = unitList[i];
            if(unit.timeSwitch.IsArrived())
            {
                if(unit.callBack != null)
                {
                    unit.callBack();
                    unit.callBack = null;
                }

                unitList.Remove(unit);
            }
        }
    }

    /// <summary>
    /// 定义的回调单元
    /// </summary>
    public class TimeSwitchUnit
    {
        public TimeOutCallBack callBack;
        public TimeSwitch timeSwitch;
        public TimeSwitchUnit(TimeOutCallBack callBack,TimeSwitch timeSwitch)
        {
            this.callBack += callBack;
            this.timeSwitch = timeSwitch;
        }
    }

    /// <summary>
    /// 加进回调列表
    /// </summary>
    /// <param name="time">Time.</param>
    /// <param name="callBack">Call back.</param>
    public TimeSwitchUnit ProduceUnit(float time,TimeOutCallBack callBack)
    {
        TimeSwitch timeSwitch = new TimeSwitch();
        TimeSwitchUnit unit = new TimeSwitchUnit(callBack,timeSwitch);
        unitList.Add(unit);
        unit.timeSwitch.StartOnce(time);
        return unit;
    }

    /// <summary>
    /// Rests the time unit.
    /// </summary>
    /// <param name="unit">Unit.</param>
    public void RestTimeUnit(TimeSwitchUnit unit)
    {
        unit.callBack = null;
        unitList.Remove(unit);
    }


    List<TimeSwitchUnit> unitList = new List<TimeSwitchUnit>();
}
