/*
 * Registers and opens the Windows performance counters that report the email archive service's
 * received and imported email counts, their per-second rates, and cache memory use.
 * InitializePerformanceCounter creates the category with all five counters only when the category
 * is missing. It then opens each counter for writing, stores it in a static property and sets
 * Initialized last. Other code reads these shared static properties, so
 * InitializePerformanceCounter must run first, and Initialized shows whether the counters are
 * usable.
 */
using System;
using System.Diagnostics;

namespace Obnevio.EmailArchive
{
    internal class EAPerformanceCounterProvider
    {
        /// <summary>
        /// These names are used both to create the counters and to open them again, so the two
        /// steps agree only while both go through these fields.
        /// </summary>
        private static readonly string CategoryName = "Email Archive Service";
        private static readonly string ReceivedEmailCountCounterName = "Received Email Count";
        private static readonly string ReceivedEmailRateCounterName = "Received Email Rate";
        private static readonly string ImportEmailCountCounterName = "Import Email Count";
        private static readonly string ImportEmailRateCounterName = "Import Email Rate";
        private static readonly string CacheMemoryCounterName = "Cache Memory";

        /// <summary>
        /// Stays false if InitializePerformanceCounter has not run or threw before all five
        /// counters were opened; in that case some counter properties may still be null.
        /// </summary>
        public static bool Initialized { get; private set; }
        public static PerformanceCounter ReceivedEmailCountCounter { get; private set; }
        public static PerformanceCounter ReceivedEmailRateCounter { get; private set; }
        public static PerformanceCounter ImportEmailCountCounter { get; private set; }
        public static PerformanceCounter ImportEmailRateCounter { get; private set; }
        public static PerformanceCounter CacheMemoryCounter { get; private set; }

        public static void InitializePerformanceCounter()
        {
            // Only the category's existence is checked: where it already exists, its counters are
            // left as they are, so a counter added to this list later is not created on that
            // machine.
            if (!PerformanceCounterCategory.Exists(CategoryName))
            {
                CounterCreationDataCollection counterDataCollection = new CounterCreationDataCollection();

                CounterCreationData receivedEmailCountData = new CounterCreationData();
                receivedEmailCountData.CounterName = ReceivedEmailCountCounterName;
                receivedEmailCountData.CounterHelp = "Total number of received emails";
                receivedEmailCountData.CounterType = PerformanceCounterType.NumberOfItems64;
                counterDataCollection.Add(receivedEmailCountData);

                CounterCreationData receivedEmailRateData = new CounterCreationData();
                receivedEmailRateData.CounterName = ReceivedEmailRateCounterName;
                receivedEmailRateData.CounterHelp = "Number of received emails per second";
                // A RateOfCountsPerSecond32 counter reports how much its raw value grew per second
                // between two samples; for example, ten increments over two seconds read as 5 per
                // second.
                receivedEmailRateData.CounterType = PerformanceCounterType.RateOfCountsPerSecond32;
                counterDataCollection.Add(receivedEmailRateData);

                CounterCreationData importEmailCountData = new CounterCreationData();
                importEmailCountData.CounterName = ImportEmailCountCounterName;
                importEmailCountData.CounterHelp = "Total number of imported emails";
                importEmailCountData.CounterType = PerformanceCounterType.NumberOfItems64;
                counterDataCollection.Add(importEmailCountData);

                CounterCreationData importEmailRateData = new CounterCreationData();
                importEmailRateData.CounterName = ImportEmailRateCounterName;
                importEmailRateData.CounterHelp = "Number of imported emails per second";
                importEmailRateData.CounterType = PerformanceCounterType.RateOfCountsPerSecond32;
                counterDataCollection.Add(importEmailRateData);

                CounterCreationData cacheMemorySize = new CounterCreationData();
                cacheMemorySize.CounterName = CacheMemoryCounterName;
                cacheMemorySize.CounterHelp = "Total number of cache memory usage";
                cacheMemorySize.CounterType = PerformanceCounterType.NumberOfItems32;
                counterDataCollection.Add(cacheMemorySize);

                // Create custom category and counters.
                PerformanceCounterCategory.Create(
                     CategoryName,
                     "Performance counter for Email Archive Service",
                     PerformanceCounterCategoryType.SingleInstance,
                     counterDataCollection);
            }

            // Passing false opens each counter as writable rather than read-only.
            ReceivedEmailCountCounter = new PerformanceCounter(CategoryName, ReceivedEmailCountCounterName, false);
            ReceivedEmailRateCounter = new PerformanceCounter(CategoryName, ReceivedEmailRateCounterName, false);
            ImportEmailCountCounter = new PerformanceCounter(CategoryName, ImportEmailCountCounterName, false);
            ImportEmailRateCounter = new PerformanceCounter(CategoryName, ImportEmailRateCounterName, false);
            CacheMemoryCounter = new PerformanceCounter(CategoryName, CacheMemoryCounterName, false);
            Initialized = true;
        }
    }
}
