// Stand-in of the push keys a Firebase database hands out: time-ordered, 8 characters of milliseconds then 12 random ones.
using System;

namespace Firebase.Database.Query
{
    internal static class PushKey
    {
        const string Chars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static readonly Random random = new Random();
        static readonly int[] lastRandom = new int[12];
        static long lastTime;

        internal static string Next()
        {
            lock (lastRandom)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (now <= lastTime)
                {
                    // Same millisecond: count the random part up by one, so keys keep their order.
                    now = lastTime;
                    var i = 11;
                    for (; i >= 0 && lastRandom[i] == 63; i--)
                        lastRandom[i] = 0;
                    if (i >= 0)
                        lastRandom[i]++;
                }
                else
                {
                    for (var i = 0; i < 12; i++)
                        lastRandom[i] = random.Next(64);
                }
                lastTime = now;

                var key = new char[20];
                for (var i = 7; i >= 0; i--, now /= 64)
                    key[i] = Chars[(int)(now % 64)];
                for (var i = 0; i < 12; i++)
                    key[8 + i] = Chars[lastRandom[i]];
                return new string(key);
            }
        }
    }
}
