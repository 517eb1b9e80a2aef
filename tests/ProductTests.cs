/*
 * Checks two referenced programs: the ConsoleApp1 assembly's entry point, run with two arguments,
 * must print only 0 and a line end, and 中文类名's method must return its own instance, while 中文测试a
 * has the value 2.
 */
using System;
using System.IO;
using VsZhTest;
using Xunit;

namespace Tests
{
    public class ProductTests
    {
        [Fact]
        public void ConsoleApp1PrintsZeroWhateverItsArguments()
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                System.Reflection.Assembly.Load("ConsoleApp1").EntryPoint.Invoke(null, new object[] { new[] { "1", "2" } });
            }
            finally
            {
                Console.SetOut(original);
            }
            Assert.Equal("0" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void VsZhTestChainsAndNumbersItsMembers()
        {
            var instance = new 中文类名();
            Assert.Same(instance, instance.带返回值的方法());
            Assert.Equal(2, (int)中文类名.中文枚举.中文测试a);
        }
    }
}
