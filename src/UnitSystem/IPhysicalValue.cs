/*
 * Contract for a physical quantity holding one or more doubles, which can be set and read either
 * in SI or in a unit picked by a short unit id. Array, list and out overloads handle series, and
 * the Append methods add values in a given unit. GetCore4ArithmeticOperations hands out a
 * Measurement, the type that IArithmeticInterpreter.Excute returns.
 */
#region Using Directives

using System.Collections.Generic;

#endregion Using Directives

namespace BRABEREN.UnitSystem
{
    public interface IPhysicalValue
    {
        void Fill(int number, double val);

        void SetSI(double val);
        void SetSI(double[] val);
        void SetInUnit(double val, short unitId);
        void SetInUnit(double[] val, short unitId);
        void SetInUnit(List<double> val, short uintId);
        void AppendInUnit(double[] val, short unitId);
        void AppendInUnit(List<double> val, short unitId);
        double GetSI();
        void GetSI(out double[] val);
        double GetInUnit(short unitId);
        void GetInUnit(out double[] val, short unitId);
        double[] GetSIRef();
        Measurement GetCore4ArithmeticOperations();

        #region Properties
        MeasureEnum MeasureTag { get; }
        List<string> AvailableUnitStrs { get; }
        /// <summary>
        /// 返回实体属性类型支持的默认的计量单位在 managemant 注册的单位集合中的索引。
        /// </summary>
        short DefaultUnitId { get; }
        short CurrentUnitId { get; set; }
        Measure MeasureObject { get; }
        #endregion Properties
    }
}
