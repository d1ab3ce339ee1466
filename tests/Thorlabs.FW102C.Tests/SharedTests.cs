/*
 * Checks the shared infrastructure. A DataService subclass must run every call through Invoke on
 * one worker thread between StartQueueThread and StopQueueThread. The pooling service must raise
 * its event repeatedly and stop raising it after StopPooling. Untils must save the current folder
 * and fall back when that folder is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Shared;
using Thorlabs.FW102C.Shared.DeviceDataService;
using Thorlabs.FW102C.Shared.PoolingService;
using Xunit;

// The simulated wheels live in one native library per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.FW102C.Tests
{
    public class DeviceQueueTests
    {
        /// <summary>
        /// QueuedService only starts and stops the queue, so the tests exercise Invoke without any
        /// device.
        /// </summary>
        private class QueuedService : DataService
        {
            public override int TryOpenDevice(string serialNo)
            {
                StartQueueThread();
                return 0;
            }

            public override int TryCloseDevice()
            {
                StopQueueThread();
                return 0;
            }

            public int Call(Func<int> call)
            {
                return Invoke(call);
            }
        }

        [Fact]
        public void CallsFromTwoThreadsRunOneAtATimeOnTheWorker()
        {
            var service = new QueuedService();
            service.TryOpenDevice("any");
            // running counts the calls inside the delegate at one moment; overlaps records each
            // time a second call starts before the first has ended.
            int running = 0;
            int overlaps = 0;
            var workers = new ConcurrentBag<int>();
            var callers = new ConcurrentBag<int>();
            // The barrier releases both threads together, so their 20 calls each compete for the
            // queue.
            var start = new Barrier(2);
            Func<int> call = () =>
            {
                if (Interlocked.Increment(ref running) > 1)
                {
                    Interlocked.Increment(ref overlaps);
                }
                workers.Add(Thread.CurrentThread.ManagedThreadId);
                Thread.Sleep(2);
                Interlocked.Decrement(ref running);
                return 0;
            };
            var threads = Enumerable.Range(0, 2).Select(_ => new Thread(() =>
            {
                callers.Add(Thread.CurrentThread.ManagedThreadId);
                start.SignalAndWait();
                for (int i = 0; i < 20; i++)
                {
                    service.Call(call);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            service.TryCloseDevice();

            // No overlaps, 40 runs all on one thread, and that thread being neither caller
            // together show that Invoke hands each call to a single worker and waits for it.
            Assert.Equal(0, overlaps);
            Assert.Equal(40, workers.Count);
            Assert.Single(workers.Distinct());
            Assert.DoesNotContain(workers.First(), callers);
        }

        [Fact]
        public void ResultAndExceptionReachTheCallerAndNothingRunsAfterStop()
        {
            var service = new QueuedService();
            service.TryOpenDevice("any");

            Assert.Equal(42, service.Call(() => 42));
            // An exception thrown on the worker reaches the caller with its type and message
            // intact.
            var thrown = Assert.Throws<TimeoutException>(() => service.Call(() => throw new TimeoutException("no answer")));
            Assert.Equal("no answer", thrown.Message);

            service.TryCloseDevice();
            bool ran = false;
            // After StopQueueThread, Invoke throws InvalidOperationException or a subclass of it
            // without running the delegate.
            Assert.ThrowsAny<InvalidOperationException>(() => service.Call(() =>
            {
                ran = true;
                return 0;
            }));
            Assert.False(ran);
        }
    }

    public class PoolingServiceTests
    {
        [Fact]
        public void RaisesRepeatedlyUntilStoppedAndNoneAfter()
        {
            var pooling = new PoolingService();
            int count = 0;
            pooling.PoolingExecuteEvent += (sender, e) => Interlocked.Increment(ref count);
            pooling.StartPooling();
            // Waits up to 5 seconds for at least three events; SpinUntil returns false if that
            // time runs out.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) >= 3, 5000));
            pooling.StopPooling();
            // The 100 ms pause lets an event already under way finish; the following 700 ms must
            // add none.
            Thread.Sleep(100);
            int atStop = Volatile.Read(ref count);
            Thread.Sleep(700);
            Assert.Equal(atStop, Volatile.Read(ref count));
        }
    }

    public class CurrentDirectoryTests
    {
        [Fact]
        public void TheFolderIsSavedAndAMissingOneFallsBackToDocuments()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The folder does not exist, yet SetCurrentDirectory still writes it to the
            // currentDirectory app setting in the personalization config file.
            Untils.SetCurrentDirectory(missing);

            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = ThorlabsProduct.PersonalizationConfig.FilePath };
            var saved = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            Assert.Equal(missing, saved.AppSettings.Settings["currentDirectory"].Value);
            // Reading the setting back finds the folder missing and returns the user's Documents
            // folder instead.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Untils.GetCurrentDirectory());
        }
    }
}
