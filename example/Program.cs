// A caller of ServerCheck: one check of the local storage server, then checks on a timer for a few ticks.
using System;
using System.Diagnostics;
using System.Threading;
using ServerCheck;

Trace.Listeners.Add(new ConsoleTraceListener());

var checker = new StrgServerChecker(3000, 2000, 2000, 3);
checker.Event += e => Console.WriteLine("Event: " + e.ResponseCode);

Console.WriteLine("CheckHeartBeat: " + checker.CheckHeartBeat());

checker.StartTimer(5000);
Thread.Sleep(16000);
checker.StopTimer();
