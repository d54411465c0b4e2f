/*
 * Console entry point that only prints a fixed greeting and then exits.
 */
using System;

namespace MilaDor
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Hello World!");
        }
    }
}
