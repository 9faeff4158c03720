/*
 * Plan rule entity describing how a schedule is built. It sets which weekdays may be used, how
 * many consumptions to arrange per business category, how many paybacks, and the today, test and
 * free-mode flags. PlanName is the primary key, while PRID is the identity column.
 * TotalConsumeTimes is the sum of the five category counts; for example, counts of 2, 1, 0, 3 and
 * 4 give 10.
 */
using System;
using System.ComponentModel;
using Selvovio.CCManage.BLL.DAL;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class PlanRule : Entity
    {
        static public int MAX_REPEATE = 1;

        /// <summary>
        /// Seven characters, one per weekday, where 1 allows planning on that day; the default
        /// allows every day.
        /// </summary>
        private string _enableWeekDays = "1111111";

        [ColumnQueryAble]
        [DisplayName("序号")]
        [IDentity]
        public int PRID
        {
            get;
            set;
        }

        /// <summary>
        /// 计划名称
        /// </summary>
        [DisplayName("计划名")]
        [ColumnQueryAble]
        [DisplayIndex(1)]
        [PrimaryKey]
        public string PlanName
        {
            get;
            set;
        }

        /// <summary>
        /// 可以进行计划的周天(1为可以安排,0为不可安排)
        /// 1表示周日,2表示周一
        /// </summary>
        [DisplayName("允许安排的星期数")]
        [ColumnQueryAble]
        [DisplayIndex(2)]
        public string EnableWeekDays
        {
            get { return _enableWeekDays; }
            set
            {
                // Only the length is checked, so a value such as "12abcde" is accepted. A null
                // value throws NullReferenceException here before the length test.
                if (value.Length != 7)
                {
                    throw new Exception("计划设置天数不符合要求，应该为7天");
                }
                _enableWeekDays = value;
            }
        }  

        /// <summary>
        ///  是否允许机器名重复
        /// </summary>
        [DisplayName("是否允许重复POS计名")]
        [ColumnQueryAble]
        [DisplayIndex(3)]
        public bool CheckMerchantName
        {
            get;
            set;
        }

        [DisplayName("民生类安排次数")]
        [ColumnQueryAble]
        [DisplayIndex(4)]
        public int PURLiving
        {
            get;
            set;
        }

        [DisplayName("房车类安排次数")]
        [ColumnQueryAble]
        [DisplayIndex(5)]
        public int PURCarHouses
        {
            get;
            set;
        }

        [DisplayName("优惠类安排次数")]
        [ColumnQueryAble]
        [DisplayIndex(6)]
        public int PURMealEntertainment
        {
            get;
            set;
        }

        [DisplayName("封顶类安排次数")]
        [ColumnQueryAble]
        [DisplayIndex(7)]
        public int PURTopClass
        {
            get;
            set;
        }

        [DisplayName("一般类安排次数")]
        [ColumnQueryAble]
        [DisplayIndex(8)]
        public int PURGenral
        {
            get;
            set;
        }

        [DisplayName("还款次数")]
        [ColumnQueryAble]
        [DisplayIndex(9)]
        public int PaybackTimes
        {
            get;
            set;
        }

        /// <summary>
        /// 总消费次数
        /// </summary>
        public int TotalConsumeTimes { get { return PURCarHouses + PURGenral + PURLiving + PURMealEntertainment + PURTopClass; } }

        /// <summary>
        /// 是否为今日生成计划
        /// </summary>
        [DisplayName("今日是否安排计划")]
        [ColumnQueryAble]
        [DisplayIndex(10)]
        public bool PlanToday
        {
            // Stored in a text column, which DataPatcher fills with 'false' for older rows;
            // EnableTest and FreeMode get the same kind of backfill.
            get;
            set;
        }

        /// <summary>
        /// 是否为试刷
        /// </summary>
        [DisplayName("是否试刷")]
        [ColumnQueryAble]
        [DisplayIndex(11)]
        public bool EnableTest
        {
            get;
            set;
        }

        /// <summary>
        /// 是否自由模式
        /// </summary>
        [DisplayName("自由模式")]
        [ColumnQueryAble]
        [DisplayIndex(12)]
        public bool FreeMode
        {
            get;
            set;
        }
    }
}
