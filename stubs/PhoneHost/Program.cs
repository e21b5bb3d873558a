// Stand-in for the phone itself: PhoneHost <path of the app's dll>, then one command a line on
// standard input (tap NAME, back, show, exit); the screen is printed after each.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: PhoneHost <path of the app's dll>");
                return 2;
            }
            using (Phone phone = new Phone(args[0]))
            {
                Console.WriteLine(phone.Show());
                string line;
                while (phone.Ended == null && (line = Console.ReadLine()) != null && line.Trim() != "exit")
                {
                    Console.WriteLine(phone.Command(line));
                }
                return phone.Failed ? 1 : 0;
            }
        }
    }
}
