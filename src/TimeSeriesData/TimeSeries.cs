/*
 * Keeps events of one type ordered by time stamp, with the event Id breaking ties, in a sorted
 * list whose values are the events' time stamps. Lookups treat each event as holding from its own
 * time until the next event's time. FindLast binary-searches for the last event at or before a
 * time and reports how that time relates to the series, and the range query and the before-time
 * query build on it. GetOnTimeStep walks a list of times forward once to give the event in force
 * at each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BRABEREN.TimeSeriesData
{
    #region 有序表结构的TimeSeries类
    [Serializable]
    public class TimeSeries<T> : TimeSeriesBase where T : class, ISimbaEvent, IEquatable<T>
    {
        /// <summary>
        /// Keys are the events, ordered by timeComparer. The values repeat each key's time stamp,
        /// so index-based time reads are direct, and Values stays in ascending order.
        /// </summary>
        private SortedList<T, System.DateTime> events;//时序数据仓
        /// <summary>
        /// Shared by every series. Because it compares Ids on equal times, lookup and removal by
        /// key find the event with the same time and Id, not the same reference.
        /// </summary>
        private static TriggertimeComparer timeComparer = new TriggertimeComparer(); //时间比较器

        #region 公有属性
        /// <summary>
        /// 触发器的个数
        /// </summary>
        public override int Count { get => events.Count; }
        /// <summary>
        /// 该触发器系列是否为空
        /// </summary>
        public override bool IsEmpty { get => Count == 0; }

        /// <summary>
        /// 起始时间
        /// </summary>
        /// <returns></returns>
        public override DateTime StartTime
        {
            // Events are in time order, so the first value is the earliest time; an empty series
            // gives DateTime.MinValue.
            get => IsEmpty ? DateTime.MinValue : events.Values[0];
        }
        /// <summary>
        /// 时间戳 
        /// </summary>
        public override DateTime[] ChangeOccurredDates
        {
            // Distinct keeps first-occurrence order, so the result is ascending, with duplicate
            // times collapsed.
            get => events.Values.Distinct().ToArray();
        }

        #endregion

        /// <summary>
        /// 触发器清零
        /// </summary>
        public override void Clear()
        {
            events.Clear();
        }

        public TimeSeries()
        {
            events = new SortedList<T, DateTime>(timeComparer);
        }
        
        /// <summary>
        /// 给系列末尾加入一个触发器
        /// timeStamp需要，一定需要，强制需求，唯一需求，不可或缺
        /// </summary>
        /// <param name="evt"></param>
        public void Add(T evt)
        {
            // SortedList throws on a key that compares equal to an existing one, so two events
            // with the same time and the same Id cannot both be added.
            events.Add(evt, evt.TimeStamp);
        }

        /// <summary>
        /// 获取第几个触发器
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public T At(int i)
        {
            // Throws when i is outside 0 to Count - 1.
            return events.Keys[i];
        }

        /// <summary>
        /// 第一个触发器
        /// </summary>
        public T First()
        {
            return IsEmpty ? null : events.Keys[0];
        }

        /// <summary>
        /// 最后一个触发器
        /// </summary>
        public T Last()
        {
            return IsEmpty ? null : events.Keys[Count - 1];
        }


        /// <summary>
        /// 目标元素的序号
        /// </summary>
        /// <param name="evt"></param>
        /// <returns></returns>
        public int Index(T evt)
        {
            // Returns -1 when no event with the same time and Id is stored.
            return events.IndexOfKey(evt);
        }

        /// <summary>
        /// 删除一个触发器
        /// </summary>
        /// <param name="evt"></param>
        public void Remove(T evt)
        {
            events.Remove(evt);
        }

        /// <summary>
        /// 删除一个触发器根据序号
        /// </summary>
        /// <param name="i"></param>
        public void RemoveAt(int i)
        {
            events.RemoveAt(i);
        }

        /// <summary>
        /// 获取某个触发器的持续时间
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TimeSpan Duration(int i)
        {
            // Time until the next event, which is zero when both share a time stamp. The last
            // event gets TimeSpan.MaxValue, as nothing follows it.
            return i != (Count - 1) ? (events.Values[i + 1] - events.Values[i]) : TimeSpan.MaxValue;
        }
               

        /// <summary>
        /// 根据起始时间和结束时间获得其间保存的触发器
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<T> FindInTimePeriod(DateTime startTime, DateTime endTime)
        {
            // Returns events with startTime <= time < endTime in ascending order, or an empty
            // list. Example: with times 1, 2, 3, 3, start 2 and end 3, FindLast gives index 3. The
            // loop below steps back past both 3s to index 1, the event at time 2 is taken, and
            // time 1 stops the scan.
            List<T> content = new List<T>();
            //找到最符合结束时间！
            int i = 0;
            CoverageMode foundMode = FindLast(endTime, out i);
            if (foundMode == CoverageMode.Empty || foundMode == CoverageMode.Before)
                return content;
            if (foundMode == CoverageMode.After) //如果成功找到的点超出序列结尾，则回归到结尾点。
                i = Count - 1;
            while (i >= 0)
            {
                // Events exactly at endTime are skipped, which makes the end of the range
                // exclusive.
                if (events.Values[i] == endTime) --i;
                else break; //不等于的话，退出
            }
            while (i >= 0)   //按照最符合结束时间的开始寻找起始时间
            {
                if (events.Values[i] >= startTime) content.Add(At(i--));
                else break;
            }
            // Events were collected from last to first.
            content.Reverse();
            return content;
        }

        /// <summary>
        /// 查询时间表中最后符合或者靠近ts的点，也可以查询时间表中最后一个
        /// 在并行代码中如果需要考虑到线程安全问题
        /// </summary>
        public CoverageMode FindLast(DateTime ts, out int prevItemIndex)
        {
            // Finds the last index whose time is <= ts. Empty: no events. Before: ts is earlier
            // than the first event. Presence: that event's time equals ts. After: the last event
            // is earlier than ts. Imprecise: ts falls strictly between two events.
            prevItemIndex = 0;
            if (IsEmpty) return CoverageMode.Empty;
            if (StartTime > ts) return CoverageMode.Before;
            int start = 0;
            int end = Count - 1;
            int half = 0;
            while (start < end) //折半查找
            {
                half = (start + end) / 2;
                if (ts < events.Values[half]) end = half - 1;
                else if (ts > events.Values[half]) start = half + 1;
                else break;
            }
            // The binary search only narrows the range. These clamps and the two loops below move
            // half to the last event not later than ts, which also passes over several events
            // sharing ts. Example: with times 1, 2, 2, 5 and ts 2, the search stops at index 1,
            // the forward loop moves to index 2, and Presence is returned.
            if (half > start) half = start; //寻找定位点
            if (half > end) half = end;
            while (ts < events.Values[half] && half > 0) half--;
            while (half < Count - 1 && ts >= events.Values[half + 1]) half++;
            prevItemIndex = half;
            if (events.Values[prevItemIndex] == ts)
                return CoverageMode.Presence;
            else if (prevItemIndex == Count - 1)
                return CoverageMode.After;
            else
                return CoverageMode.Imprecise;
        }

        /// <summary>
        /// 根据时间戳查询时间表中最后符合的触发器（含准确）
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public T FindLastWithTimeStamp(DateTime ts)
        {
            int i;
            // Includes an event exactly at ts; returns null when the series is empty or ts is
            // before the first event.
            return FindLast(ts, out i) == CoverageMode.Before || FindLast(ts, out i) == CoverageMode.Empty ? null : At(i);
        }

        /// <summary>
        /// 根据时间戳查询时间表中最后符合或者靠近的触发器（不含准确）
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public T FindLastBeforeTimeStamp(DateTime ts)
        {
            CoverageMode flag = FindLast(ts, out int i);
            if (flag == CoverageMode.Before || flag == CoverageMode.Empty) return null;
            else if (flag == CoverageMode.Presence) //在目标时间点存在索引，直接取用
            {
                // Steps back over every event stamped exactly ts and returns null when none is
                // earlier. Example: times 1, 3, 3 and ts 3 give the event at 1.
                while (ts == events.Values[i])
                {
                    if (--i < 0)
                        return null;
                }
            }
            return At(i); //在目标时间点不存在事件。按事件是瞬时时刻理解，则返回
        }

        /// <summary>
        /// 指定参照对象是否是当前状态
        /// </summary>
        /// <param name="other">对比对象</param>
        /// <returns></returns>
        public bool IsCurrentState(T other)
        {
            if (Count == 0) return false;
            // With T constrained to a class, != here compares references, so an equal but
            // different instance is not the current state.
            if (At(Count - 1) != other) return false;
            return true;
        }

        /// <summary>
        /// 得到序列上，与目标步长相符的阶段状态。
        /// </summary>
        /// <param name="timeStep"></param>
        /// <returns></returns>
        public T[] GetOnTimeStep(DateTime[] timeStep)
        {
            ///判断空入口
            if (timeStep == null || timeStep.Length == 0 || Count == 0)
                return null;
            // Times are processed in one forward pass, so they are expected in ascending order; a
            // time earlier than the current event keeps the previous result.
            T[] _events = new T[timeStep.Length]; //创建容器
            int sn = 0;
            // sn starts at the last event at or before the first time, or at 0, and seed is null
            // if that time precedes every event.
            T seed = FindLast(timeStep[0], out sn) == CoverageMode.Before ? null : At(sn); //创建时间种子
            for (int i = 0; i < timeStep.Length; i++)
            {
                // Advances sn past every event at or before timeStep[i], then steps back one to
                // the last such event. Example: events at 2 and 5 with times 1, 2, 6 give null,
                // then the event at 2, then the event at 5.
                if (timeStep[i] >= events.Values[sn])
                {
                    //对于大于等于触发器时间的新的时间点，按照时间续前并加入时序队列
                    do
                    {
                        sn++;
                    } while (sn < events.Count && timeStep[i] >= events.Values[sn]);
                    seed = At(--sn);
                }
                _events[i] = seed;
            }
            return _events;//返回时序触发器
        }
    }
    /// <summary>
    /// List<ISimbaEvent>用时间进行排序的类
    /// </summary>
    [Serializable]
    internal class TriggertimeComparer : IComparer<ISimbaEvent>
    {
        public int Compare(ISimbaEvent x, ISimbaEvent y)
        {
            // Orders by time stamp and, on equal times, by Id, and reduces either difference to
            // -1, 0 or 1. Example: equal times with Ids 5 and 3 give 1, so the event with Id 5
            // sorts after the event with Id 3.
            long dt = (x.TimeStamp - y.TimeStamp).Ticks;
            dt = dt == 0 ? x.Id - y.Id : dt;
            return dt < 0 ? -1 : (dt == 0 ? 0 : 1);
        }
    }
    #endregion

}
