/*
 * A simulation case owns one input warehouse and one output warehouse per subcase, each wrapped in
 * a Replacement. A base case keeps its own input. A case of any other category copies the input of
 * its family's activated base case from Deck and recopies it whenever that base input was modified
 * later. A run goes through PrepareToEvolve, which checks the variables and rebuilds the outputs,
 * then PreSimProcessing, then SubcaseExecution for each subcase id, then PostSimProcessing.
 * PostTreatmentToEvolve then snapshots the input and may issue a new serial number. The
 * serialization hooks leave a derived case's input out of the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.Utils;

namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// 用户已建立的的数值模拟问题实例。
    /// </summary>
    [Serializable]
    public abstract class NumericalSimulationCase : IIdentity
    {
        /// <summary>
        /// 当前NumericalSimulationCase对象所属的类型。
        /// 注意：自身既是子类型又是父类型。
        /// </summary>
        public CaseType Category { get; private set; }

        /// <summary>
        /// 当且仅当指定用例失效后，则它的所有下游系列也失效。
        /// </summary>
        public bool IsSection { get { return false; } }

        /// <summary>
        /// True when a non-empty input or any non-empty output reports Modified. For a derived
        /// case, reading Input here may first refresh it from the base case. The setter ignores its
        /// value.
        /// </summary>
        public bool Modified
        {
            get
            {
                if (input != null && !input.IsEmpty()
                    && Input.Modified) return true;

                if (outputs != null)
                {
                    for (int i = 0; i < outputs.Length; i++)
                    {
                        if (!outputs[i].IsEmpty()
                            && Output(i).Modified) return true;
                    }
                }

                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Forwards the database information to every replacement that GetInnerReplacement returns
        /// for the Database purpose.
        /// </summary>
        public void DataBaseInformationDistribute(object dbInfo)
        {
            // 必定包含input，可能包含output。
            List<object> innerReps = GetInnerReplacement(Initiator.Database);
            if (innerReps != null)
            {
                foreach (object inRep in innerReps)
                {
                    IReplacement replacement = inRep as IReplacement;
                    if (replacement != null) replacement.SetDataBaseInformation(dbInfo);
                }
            }
        }

        /// <summary>
        /// Refilled by DifferencesRecollect, which returns this same list instance instead of a
        /// copy.
        /// </summary>
        private List<string> modifications2base = new List<string>();

        /// <summary>
        /// Database covers both input and outputs, EntireFamily covers input only, and Evolution
        /// covers outputs only.
        /// </summary>
        public List<object> GetInnerReplacement(Initiator purpose = Initiator.Database)
        {
            List<object> reps = new List<object>();

            if (purpose == Initiator.Database || purpose == Initiator.EntireFamily)
            {
                if (Category == CaseType.BaseCase)
                {
                    reps.Add(input);
                }
                else
                {
                    // A derived case adds no input replacement. It only rebuilds
                    // modifications2base as a side effect.
                    DifferencesRecollect();
                }
            }

            if (purpose == Initiator.Database || purpose == Initiator.Evolution)
            {
                if (outputs != null)
                    foreach (Replacement<OutputDataWarehouse> item in outputs)
                        reps.Add(item);
            }

            return reps;
        }

        /// <summary>
        /// Input.Modified = True所进行的操作。
        /// </summary>
        public void PrepareToEvolve()
        {
            // 检查枚举变量设置，创建output satacase。
            int _subCaseCount;
            // If the variable check fails, the method returns without changing anything, and the
            // previous outputs stay in place.
            if (!VariableCheck(out _subCaseCount)) return;

            SubCaseCount = _subCaseCount;

            Input.Modified = true;

            if (outputs != null)
            {
                for (int i = 0; i < outputs.Length; i++)
                {
                    // Old outputs are disconnected before the array is replaced.
                    outputs[i].Disconnect();
                }
            }
            
            // One output is created per subcase. With no unsuppressed variables SubCaseCount is 1,
            // and with variables all having 3 enum values it is 3.
            outputs = new Replacement<OutputDataWarehouse>[SubCaseCount];
            for (int i = 0; i < SubCaseCount; i++)
            {
                outputs[i] = new Replacement<OutputDataWarehouse>();
                outputs[i].Value = CreatOutputDataStructure(i);
            }
        }

        /// <summary>
        /// 重置input的Modified状态。
        /// </summary>
        /// <returns></returns>
        public long PostTreatmentToEvolve(bool evolut = true)
        {
            // Only a base case can evolve. Other cases return the empty serial number, the same
            // value the non-evolving branch returns.
            if (Category != CaseType.BaseCase) return SerialNumberGenerator.EmptySN;

            // The live input is hooked to its buffer before cloning, and the clone receives
            // VersionUpdate.
            Input.HookUp2Buffer();
            
            InputDataWarehouse temp = Input.DeepClone(false);
            temp.VersionUpdate();

            if (evolut)
            {
                // Evolving wraps the clone in a new Replacement, issues a new serial number, and
                // reports the case to Deck under its family number.
                input = new Replacement<InputDataWarehouse>(temp);
                SerialNumber = SerialNumberGenerator.GetNew();

                Deck.Instance.BaseCaseEvolution(this.CaseFamilyIdentifyNumber, this);
                
                return SerialNumber;
            }
            else
            {
                // Without evolution, the clone goes into the existing Replacement and the serial
                // number stays the same.
                input.Replace(temp);
                return SerialNumberGenerator.EmptySN;
            }
        }

        /// <summary>
        /// 包括input连带的probability、randomconst更新，以及更新过程中产生的与先前文件的冲突的检查。
        /// </summary>
        /// <returns></returns>
        public bool PreSimProcessing()
        {
            // 等待被sample的随机变量注册。
            var varis = Input.GetVariList();
            // Marks every unsuppressed Variable as sampling. This always returns true.
            if (varis != null)
                foreach (Knot knot in varis)
                    if (knot is Variable v && !v.IsSuppressed) v.IsSampling = true;

            return true;
        }

        public bool SubcaseExecution(int id = 0)
        {
            var varis = Input.GetVariList();
            // Each unsuppressed Variable switches to sample id before Input.Implement writes into
            // output id. An id outside 0 to SubCaseCount-1 makes Output throw.
            if (varis != null)
                foreach (Knot knot in varis)
                    if (knot is Variable v && !v.IsSuppressed) v.Switch(id);

            Input.Implement(Output(id));

            return true;
        }

        public bool SubcaseExport(string path, int id = 0)
        {
            // The subclass writes the input and the chosen output as an external script at path.
            Dump2ExternalScript(Input, Output(id), path);

            return true;
        }

        /// <summary>
        /// 确保上一个任务执行数据被记录后，才被执行。
        /// </summary>
        /// <returns></returns>
        public bool PostSimProcessing()
        {
            var varis = Input.GetVariList();
            // Reverses PreSimProcessing by clearing IsSampling on every unsuppressed Variable.
            if (varis != null)
                foreach (Knot knot in varis)
                    if (knot is Variable v && !v.IsSuppressed) v.IsSampling = false;

            return true;
        }

        // 输出：序列化的，数据集特化，纯计算部分的输入数据;易于执行的计算文件输出及附属信息
        protected abstract bool Dump2ExternalScript(InputDataWarehouse _input, OutputDataWarehouse _output, string path);

        public int SubCaseCount { get; private set; }
        protected abstract OutputDataWarehouse CreatOutputDataStructure(int subCaseId);

        /// <summary>
        /// 分析NumericalSimulationCase是否可继续执行。
        /// 若存在未被抑制的变量，enumCountMax表示其中最大的枚举数；否则enumCountMax=1。
        /// </summary>
        /// <param name="enumCountMax"> 最大枚举数，无枚举变量时为1 </param>
        /// <returns> 是否可执行 </returns>
        public bool VariableCheck(out int enumCountMax)
        {
            // With no variables, or none unsuppressed, the case runs as a single subcase.
            enumCountMax = 1;

            //检查枚举型变量。
            SortedSet<Knot> varis = Input.GetVariList();

            if (varis == null || varis.Count == 0) return true;

            List<int> enumCountList = new List<int>();
            foreach (Knot knot in varis)
            {
                if (knot is Variable v && !v.IsSuppressed) enumCountList.Add(v.EnumCount);
            }

            if (enumCountList.Count == 0) return true;

            // For example, enum counts [3, 3] give 3 and pass. [3, 2] fail in the loop below, and
            // [0, 0] fail right here.
            enumCountMax = enumCountList.Max();

            // 存在某个枚举型变量的枚举数为0
            if (enumCountMax == 0) return false;

            // 各个枚举型变量的枚举数不相同
            for (int i = 0; i < enumCountList.Count; i++)
                if (enumCountList[i] != enumCountMax) return false;

            return true;
        }

        /// <summary>
        /// The result of LogicCheck is ignored, so only IntegrityCheck decides the return value.
        /// </summary>
        public bool CompleteCheck()
        {
            // 已输入数据的合理性检查。
            // 如坐标点是否处于流场内等。
            // 不包含输入数据的完整性检查。
            Input.LogicCheck();

            // 输入数据的完整性检查。
            // 如边界条件的完整性等。
            return Input.IntegrityCheck();
        }

        /// <summary>
        /// 生成当前工况id和itsBaseCase之间差异关键字序列
        /// </summary>
        /// <returns></returns>
        public List<string> DifferencesRecollect()
        {
            modifications2base.Clear();

            var input = Input;

            // The input lists its own modifications into the shared list. For a derived case,
            // Input may be refreshed from the base case first.
            input.SerializeModis(ref modifications2base);

            return modifications2base;
        }

        /// <summary>
        /// 记录稳态求解工况的各个属性值。
        /// </summary>
        public DateTime CreateTime { get; private set; }
        public Int64 SerialNumber { get; private set; }
        public Int64 CaseFamilyIdentifyNumber { get; private set; }

        public NumericalSimulationCase()
        {
            // The family number and the serial number are two separate new numbers, so a new case
            // starts its own family.
            CaseFamilyIdentifyNumber = SerialNumberGenerator.GetNew();
            SerialNumber = SerialNumberGenerator.GetNew();
            Category = CaseType.BaseCase;
            CreateTime = DateTime.Now;

            input = new Replacement<InputDataWarehouse>();
            // SubCaseCount starts at 0, so Output throws until PrepareToEvolve has run.
            input.Value = CreatInputDataStructure();

            SubCaseCount = 0;
        }

        protected abstract InputDataWarehouse CreatInputDataStructure();

        /// <summary>
        /// Only base cases can derive. Any other category returns null.
        /// </summary>
        public NumericalSimulationCase Derive(CaseType type)
        {
            if (this.Category != CaseType.BaseCase)
            {
                return null;
            }

            // Deep-copied by binary serialization. The family number is kept, and the input is
            // then cleared so the Input getter fills it from the base case.
            NumericalSimulationCase newCase = Method.DeepCopyByBinary(this);

            newCase.input = null;
            newCase.outputs = null;
            newCase.SubCaseCount = 0;

            newCase.modifications2base.Clear();
            newCase.CreateTime = DateTime.Now;

            newCase.SerialNumber = SerialNumberGenerator.GetNew();
            newCase.Category = type;

            return newCase;
        }

        /// <summary>
        /// Only base cases can be copied. The copy stays a base case but is given a new family
        /// number and a new serial number.
        /// </summary>
        public NumericalSimulationCase Copy()
        {
            if (this.Category != CaseType.BaseCase)
            {
                return null;
            }

            NumericalSimulationCase newCase = Method.DeepCopyByBinary(this);

            newCase.CaseFamilyIdentifyNumber = SerialNumberGenerator.GetNew();
            newCase.SerialNumber = SerialNumberGenerator.GetNew();
            newCase.CreateTime = DateTime.Now;

            newCase.modifications2base.Clear();

            // The copy gets its own version-updated clone of this input. The outputs and
            // SubCaseCount come from the deep copy.
            var tmpInput = this.Input.DeepClone(false);
            tmpInput.VersionUpdate();

            newCase.input = new Replacement<InputDataWarehouse>(tmpInput);

            return newCase;
        }

        /// <summary>
        /// Not serialized. It holds a derived case's input only between OnSerializing and
        /// OnSerialized.
        /// </summary>
        [NonSerialized]
        private Replacement<InputDataWarehouse> InputCache;
        private Replacement<InputDataWarehouse> input;
        public InputDataWarehouse Input
        {
            get
            {
                // A derived case always looks up the activated base case of its family through
                // Deck, which must already hold both.
                if (Category != CaseType.BaseCase)
                {
                    Int64 baseSN = Deck.Instance.GetCaseFamily(this.CaseFamilyIdentifyNumber).ActivatedBaseCaseSn;
                    InputDataWarehouse baseInput = Deck.Instance.GetSingleCase(baseSN).Input;

                    bool noRecord = false;
                    if (input == null)
                    {
                        input = new Replacement<InputDataWarehouse>();
                        noRecord = true;
                    }

                    if (input.Value != null)
                    {
                        DateTime baseTime = baseInput.LastModifiedTime;
                        DateTime myTime = input.Value.LastModifiedTime;
                        // A base input modified after this copy was made makes the copy stale.
                        if (baseTime > myTime) noRecord = true;
                    }

                    //更新input数据。
                    if (noRecord)
                    {
                        // A stale or missing copy is replaced by a fresh deep clone of the base
                        // input, so any earlier changes in the old copy are dropped.
                        input = new Replacement<InputDataWarehouse>();
                        input.Value = baseInput.DeepClone(true);
                        input.Value.LastModifiedTime = DateTime.Now;
                    }
                }

                return input.Value;
            }
        }

        private Replacement<OutputDataWarehouse>[] outputs;
        public OutputDataWarehouse Output(int id)
        {
            // The id is checked against SubCaseCount, not against the length of the outputs array.
            if (id < 0 || id >= SubCaseCount)
                throw new IndexOutOfRangeException("Less than " + (id + 1) + " subcases");
            else
                return outputs[id].Value;
        }

        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // A derived case's input is moved aside before serialization, so a deserialized
            // derived case rebuilds its input from the base case on the first Input read.
            if (Category != CaseType.BaseCase)
            {
                InputCache = input;
                input = null;
            }
        }

        [System.Runtime.Serialization.OnSerialized]
        private void OnSerializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (Category != CaseType.BaseCase)
            {
                // The input moved aside is restored once serialization is done, leaving the live
                // object unchanged.
                input = InputCache;
                InputCache = null;
            }
        }

    }
}
