/*
 * Holds one read-only battery sample (status, accumulated charge, voltage, current, temperature)
 * stamped with the local time at construction; SameDataValues compares samples while ignoring that
 * stamp.
 */
using System;

namespace Pulsar
{
    public class BatteryData
    {
        private DateTime _Time;
        private int _Status;
        private int _AccCharge;
        private double _Voltage;
        private double _Current;
        private double _Temperature;

        /// <summary>
        /// All readings start at zero; _Status is not assigned and keeps its default, also 0.
        /// </summary>
        public BatteryData()
        {
            _Time = DateTime.Now;
            _AccCharge = 0;
            _Voltage = 0;
            _Current = 0;
            _Temperature = 0;
        }

        public BatteryData(int status, int accCharge, double voltage, double current, double temperature)
        {
            this._Time = DateTime.Now;
            this._Status = status;
            this._AccCharge = accCharge;
            this._Voltage = voltage;
            this._Current = current;
            this._Temperature = temperature;
        }

        public DateTime Time
        {
            get { return _Time; }
        }

        public int Status
        {
            get { return _Status; }
        }

        public int AccCharge
        {
            get { return _AccCharge; }
        }

        public double Voltage
        {
            get { return _Voltage; }
        }

        public double Current
        {
            get { return _Current; }
        }

        public double Temperature
        {
            get { return _Temperature; }
        }

        /// <summary>
        /// Uses exact equality on all five readings, doubles included, and leaves Time out: two
        /// samples of 3.7 V taken a minute apart match, while 3.7 and 3.7000001 do not.
        /// </summary>
        public bool SameDataValues(BatteryData other)
        {
            return Status == other.Status && AccCharge == other.AccCharge && Voltage == other.Voltage && Current == other.Current && Temperature == other.Temperature;
        }
    }

}
