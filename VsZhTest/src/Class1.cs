/*
 * Declares a class with public fields, auto-properties, a nested delegate and enum, and methods
 * whose bodies are all empty, so no call on it changes any state.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VsZhTest
{
    public class 中文类名
    {
        private int 中文字段;
        public List<string> 中文列表;
        public EventHandler 中文事件;

        public 中文类名()
        {
            // Resolves to the parameterless overload, which does nothing, so construction leaves
            // every field at its default.
            aaa();
        }

        public Thread th { get; set; }

        public string 中文属性 { get; set; }

        public void 中文方法()
        {

        }

        public Action action;

        public void 中文减法()
        {

        }

        public 中文类名 带返回值的方法()
        {

            return this;
        }

        public delegate void 中文委托();

        public void 音量调整方法调用()
        {
        }

        public enum 中文枚举
        {
            中文测试 = 1,

            /// <summary>
            /// Takes the value 2, following the explicit 1 above; no member is 0, so a new
            /// instance's 枚举 property holds an unnamed value.
            /// </summary>
            中文测试a
        }
        public 中文类名.中文枚举 枚举
        {
            get;
            set;
        }

        public void aaa() { }
        public void aaa(int a) { }

        public void addition() { }

        public void adaptation() { }
    }
}
