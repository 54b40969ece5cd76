using System;
using Util;

namespace CCCore
{
    ///<summary>
    ///The User class holds the registered user of the app and is used to check the authenticity of a license.
    ///</summary>
    public class User
    {

        private const int LOWER_ORDER_NUMBER = 100000;
        private const int UPPER_ORDER_NUMBER = 900000;
        private const int DATE_OFFSET = 199;
        private const int TRIAL_PERIOD = 30;
        private const int MIN_NAME_LENGTH = 5;


        private Session s;
        private string name;
        private int order_number;
        private long license_number;
        private DateTime startDate;
        private static int[] OFFSET = new int[]{0, 0, 0, 0};
        private static int[] BLOCKED_ORDER_NUMS = new int[0];

        ///<summary>
        ///This constructor creates a user and validates the user with the given order number and license number.
        ///</summary>
        ///<param name="name">Registered name of the user</param>
        ///<param name="order_number">Order number of the license</param>
        ///<param name="license_number">License number given in the key file</param>
        public User(Session s, string name, int order_number, long license_number)
        {
            this.s = s;
            this.order_number = ((order_number > LOWER_ORDER_NUMBER) && (order_number < UPPER_ORDER_NUMBER)) ? order_number : -1;
            this.license_number = license_number > 0 ? license_number : -1;
            // On a match, checkLicense stores name, order number and license number and saves
            // them. On failure the name becomes the trial text, which isLicensed compares against.
            this.name = checkLicense(name, order_number, license_number) ? name : "Cookie Crusher (30-Day Trial Version)";
            // When the trial starts, the start date read here is written back, so the first run
            // stores today's date.
            startDate = getDate();
            if (!isLicensed())
                saveDate();
        }

        public Int32 TrialPeriod { get { return TRIAL_PERIOD; } }

        /// <summary>
        /// Name retreived from the license.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        ///<summary>
        ///OrderNumber retreived from the license.
        ///</summary>
        public int OrderNumber
        {
            get
            {
                return order_number;
            }
        }

        ///<summary>
        ///Denotes whether the application has been licensed.
        ///</summary>
        public bool isLicensed()
        {
            // Both conditions are needed: a real name alone, with an order number of -1, does not
            // count as licensed.
            if (!this.name.Equals("Cookie Crusher (30-Day Trial Version)") && this.order_number > 0)
                return true;
            return false;
        }

        ///<summary>
        /// Denotes whether the trial period is over.
        ///</summary>
        ///<returns>True if trial period is over, false otherwise.</returns>
        public bool isBeyondTrialPeriod()
        {
            return getDaysOver() > 0;
        }

        ///<summary>
        /// Obtains the number of days used.
        ///</summary>
        ///<returns>Number of days used, includes current day.</returns>
        public int getDaysUsed()
        {
            // The current day is counted, so on the 30th day getDaysOver returns 0 and the trial
            // is not yet over.
            return DateTime.Now.Subtract(startDate).Days + 1;
        }

        ///<summary>
        /// Obtains the number of days over the trial period.
        ///</summary>
        ///<returns>Number of days over the trial period; zero or negative while still within it.</returns>
        public int getDaysOver()
        {
            return getDaysUsed() - TRIAL_PERIOD;
        }


        public bool checkLicense(string name, int order_number, long license_number)
        {
            // Unlike the constructor's check, both order number bounds are inclusive here.
            if (name == null || name.Length < MIN_NAME_LENGTH || order_number < LOWER_ORDER_NUMBER || order_number > UPPER_ORDER_NUMBER || isBlockedOrderNumber(order_number))
                return false;
            long decryptedNumber = generateCode(name, order_number);
            if (decryptedNumber == license_number)
            {
                this.name = name;
                this.order_number = order_number;
                this.license_number = license_number;
                saveLicenseData();
                return true;
            }
            return false;

        }

        private void saveDate()
        {
            
            // The stored values are shifted by DATE_OFFSET, and getDate subtracts it again. For
            // example, March is stored as 202.
            s.Settings.startDateMonth = startDate.Month + DATE_OFFSET;
            s.Settings.startDateDay = startDate.Day + DATE_OFFSET;
            s.Settings.startDateYear = startDate.Year + DATE_OFFSET;
        }

        private void saveLicenseData()
        {
            
            s.Settings.userName = name;
            s.Settings.orderNumber = order_number;
            s.Settings.licenseNumber = license_number;
        }

        private long generateCode(string name, int order_number)
        {
            return (StringUtil.convertStringToInt(name) + order_number) * OFFSET[0] - OFFSET[1] - OFFSET[2] - OFFSET[3];
        }

        private DateTime getDate()
        {
            int month = 0;
            int day = 0;
            int year = 0;
            try
            {
                month = s.Settings.startDateMonth - DATE_OFFSET;
                day = s.Settings.startDateDay - DATE_OFFSET;
                year = s.Settings.startDateYear - DATE_OFFSET;
            }
            catch (Exception)
            {
                // If the settings cannot be read, the trial is treated as starting today.
                return DateTime.Now;
            }
            try
            {
                // All three stored fields being zero means no date was ever saved, so the trial
                // starts now.
                if (month == -199 && day == -199 && year == -199)
                    return DateTime.Now;
                return new DateTime(year, month, day);
            }
            catch (Exception)
            {
                // A stored date that is not a valid date puts the start 30 days back. getDaysUsed
                // then returns at least 31, so the trial counts as over.
                return DateTime.Now.Subtract(TimeSpan.FromDays(TRIAL_PERIOD));
            }
        }

        private bool isBlockedOrderNumber(int order_number)
        {
            for (int x = 0; x < BLOCKED_ORDER_NUMS.Length; x++)
                if (order_number == BLOCKED_ORDER_NUMS[x])
                    return true;
            return false;
        }

    }
}
