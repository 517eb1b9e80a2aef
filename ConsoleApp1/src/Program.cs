/*
 * Adds two integers, both zero, and writes their sum, 0, to the console.
 */
using System;

namespace ConsoleApp1
{
    class Program
    {
        private static void Main(string[] args)
        {
            int first = 0;
            int second = 0;
            int sum = first + second;
            Console.WriteLine(sum);
        }
    }
}
