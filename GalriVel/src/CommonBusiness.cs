/*
 * Static helpers for body metrics, scale command bytes and age-and-sex food targets; none of them
 * keeps state, so they can be called in any order. BMI, BMR and lean body mass are computed
 * directly from their inputs with double arithmetic. Two methods build fixed-layout byte arrays
 * and pack multi-byte integers high byte first. The five food-target methods each turn an age into
 * a band index through CheckAgeRange and then pick a value for that band, with separate tables for
 * males and females in all but dairy.
 */
namespace GalriVel
{
    public static class CommonBusiness
    {
        /// <summary>
        /// Divides weight by height squared and multiplies by 703 in the imperial branch, which
        /// puts pounds and inches on the same scale as kilograms and metres: 150 lb at 65 in gives
        /// 150 / 4225 * 703 ≈ 24.96, and 70 kg at 1.75 m gives about 22.86. A zero height gives
        /// infinity or NaN rather than an exception, because this is double division.
        /// </summary>
        public static double CalculateBMIValue(double weight, double height, bool isImperial = true)
        {
            if (isImperial)
            {
                return (weight / (height * height)) * 703; //Caculate for english meter BMI
            }
            return (weight / (height * height)); //Caculate for metic meter BMI
            
        }

        /// <summary>
        /// Mifflin-St Jeor form, with weight in kilograms, height in centimetres and age in years;
        /// the sexes differ only in the final constant, +5 or -161. Example: 70 kg, 175 cm and 30
        /// years give 700 + 1093.75 - 150 + 5 = 1648.75 for a male and 1482.75 for a female.
        /// </summary>
        public static double CalculateBMRValue(double weight, double height, double age, bool isMale)
        {
            if (isMale)
            {
                return ((10 * weight) + (6.25 * height) - (5 * age) + 5); // Formula BMR
            }

            return ((10 * weight) + (6.25 * height) - (5 * age) - 161); // Formula BMR
        }
        
        /// <summary>
        /// bodyFat is a percentage, not a fraction: 80 with 25 gives 80 - 20 = 60, and any value
        /// above 100 makes the result negative.
        /// </summary>
        public static double CalculateLBMValue(double weight ,double bodyFat)
        {
            return weight - (weight * (bodyFat/100));
        }

        /// <summary>
        /// Fixed two-byte command with no parameters; each call builds a new array, so a caller may
        /// change the one it gets.
        /// </summary>
        public static byte[] GetDataToRestScale()
        {
            var datas = new byte[2];
            datas[0] = 2;
            datas[1] = 149;
            return datas;
        }

        /// <summary>
        /// Builds a 15-byte command: three fixed leading bytes, userId as four bytes from high to
        /// low, one byte each for height, sex, age, waistline and hips, the low 16 bits of weightKg
        /// with the high byte first, and a unit flag.
        /// </summary>
        public static byte[] GetDataToSetupScale(int userId, int height, bool isMale, int age, int waistline, int hips, int weightKg, bool isMetric)
        {
            var datas = new byte[15];
            datas[0] = 15;
            datas[1] = 144;
            datas[2] = 1;
            // Each shift pair moves the wanted byte to the top and then back down; the byte cast
            // drops the sign bits that the arithmetic right shift brings in, so 0x01020304 gives
            // 1, 2, 3, 4.
            datas[3] = (byte)(userId >> 24);
            datas[4] = (byte)((userId << 8) >> 24);
            datas[5] = (byte)((userId << 16) >> 24);
            datas[6] = (byte)((userId << 24) >> 24);
            // In the default unchecked context an explicit byte cast keeps only the low 8 bits, so
            // a height of 300 would be sent as 44.
            datas[7] = (byte)height;
            // Sex and unit flags use 1 for true and 2 for false, never 0.
            datas[8] = isMale ? (byte)1 : (byte)2;
            datas[9] = (byte)age;
            datas[10] = (byte)waistline;
            datas[11] = (byte)hips;
            // Only the low two bytes of weightKg are sent: 700 is 0x02BC and becomes 2 then 188,
            // while 70000 would lose its top bits.
            datas[12] = (byte)((weightKg << 16) >> 24);
            datas[13] = (byte)((weightKg << 24) >> 24);
            datas[14] = isMetric ? (byte)1 : (byte)2;
            return datas;
        }

        /// <summary>
        /// Looks up the band from CheckAgeRange and returns the value for that band and sex.
        /// CheckAgeRange returns only 0 to 6 and every case is listed, so the starting 0 is never
        /// returned. Example: a 25-year-old female is in band 4 and gets 2.
        /// </summary>
        public static float FruitsTarget(bool isMale, int age)
        {
            float value = 0;
            if (isMale)
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 1;
                        break;
                    case 1:
                        value = 1.5f;
                        break;
                    case 2:
                        value = 1.5f;
                        break;
                    case 3:
                        value = 2;
                        break;
                    case 4:
                        value = 2;
                        break;
                    case 5:
                        value = 2;
                        break;
                    case 6:
                        value = 2;
                        break;
                }
            }
            else
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 1;
                        break;
                    case 1:
                        value = 1;
                        break;
                    case 2:
                        value = 1.5f;
                        break;
                    case 3:
                        value = 1.5f;
                        break;
                    case 4:
                        value = 2;
                        break;
                    case 5:
                        value = 1.5f;
                        break;
                    case 6:
                        value = 1.5f;
                        break;
                }
            }
            return value;
        }
        /// <summary>
        /// Uses one table for both sexes: 2 up to age 3, 2.5 for ages 4 to 8, and 3 from age 9 on.
        /// </summary>
        public static float DairyTarget(int age)
        {
            float value = 0;
            switch (CheckAgeRange(age))
            {
                case 0:
                    value = 2;
                    break;
                case 1:
                    value = 2.5f;
                    break;
                case 2:
                    value = 3;
                    break;
                case 3:
                    value = 3;
                    break;
                case 4:
                    value = 3;
                    break;
                case 5:
                    value = 3;
                    break;
                case 6:
                    value = 3;
                    break;
            }
            return value;
        }
        /// <summary>
        /// The male and female tables split from band 2 on. Both fall again in band 6, ages 51 and
        /// up, where the male value drops from 3 to 2.5.
        /// </summary>
        public static float VegetablesTarget(bool isMale, int age)
        {
            float value = 0;
            if (isMale)
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 1;
                        break;
                    case 1:
                        value = 1.5f;
                        break;
                    case 2:
                        value = 2.5f;
                        break;
                    case 3:
                        value = 3;
                        break;
                    case 4:
                        value = 3;
                        break;
                    case 5:
                        value = 3;
                        break;
                    case 6:
                        value = 2.5f;
                        break;
                }
            }
            else
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 1;
                        break;
                    case 1:
                        value = 1.5f;
                        break;
                    case 2:
                        value = 2;
                        break;
                    case 3:
                        value = 2.5f;
                        break;
                    case 4:
                        value = 2.5f;
                        break;
                    case 5:
                        value = 2.5f;
                        break;
                    case 6:
                        value = 2;
                        break;
                }
            }
            return value;
        }
        /// <summary>
        /// Male values peak at 6.5 for ages 14 to 30, while female values peak at 5.5 only in band
        /// 4, ages 19 to 30.
        /// </summary>
        public static float ProteinsTarget(bool isMale, int age)
        {
            float value = 0;
            if (isMale)
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 2;
                        break;
                    case 1:
                        value = 4;
                        break;
                    case 2:
                        value = 5;
                        break;
                    case 3:
                        value = 6.5f;
                        break;
                    case 4:
                        value = 6.5f;
                        break;
                    case 5:
                        value = 6;
                        break;
                    case 6:
                        value = 5.5f;
                        break;
                }
            }
            else
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 2;
                        break;
                    case 1:
                        value = 4;
                        break;
                    case 2:
                        value = 5;
                        break;
                    case 3:
                        value = 5;
                        break;
                    case 4:
                        value = 5.5f;
                        break;
                    case 5:
                        value = 5;
                        break;
                    case 6:
                        value = 5;
                        break;
                }
            }
            return value;
        }
        /// <summary>
        /// Example: a 40-year-old male is in band 5 and gets 7, and a female of the same age gets
        /// 6.
        /// </summary>
        public static float GrainsTarget(bool isMale, int age)
        {
            float value = 0;
            if (isMale)
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 3;
                        break;
                    case 1:
                        value = 5;
                        break;
                    case 2:
                        value = 6;
                        break;
                    case 3:
                        value = 8;
                        break;
                    case 4:
                        value = 8;
                        break;
                    case 5:
                        value = 7;
                        break;
                    case 6:
                        value = 6;
                        break;
                }
            }
            else
            {
                switch (CheckAgeRange(age))
                {
                    case 0:
                        value = 3;
                        break;
                    case 1:
                        value = 5;
                        break;
                    case 2:
                        value = 5;
                        break;
                    case 3:
                        value = 6;
                        break;
                    case 4:
                        value = 6;
                        break;
                    case 5:
                        value = 6;
                        break;
                    case 6:
                        value = 5;
                        break;
                }
            }
            return value;
        }
        /// <summary>
        /// Maps an age to one of seven bands: up to 3, 4 to 8, 9 to 13, 14 to 18, 19 to 30, 31 to
        /// 50, and 51 or more. Each lower-bound test is already implied by the test that failed
        /// before it. Any age at or below 3, negative ones included, gives 0, and anything above 50
        /// gives 6.
        /// </summary>
        private static int CheckAgeRange(int age)
        {
            int range;
            if (age <= 3)
            {
                range = 0;
            }
            else if (age >= 4 && age <= 8)
            {
                range = 1;
            }
            else if (age >= 9 && age <= 13)
            {
                range = 2;
            }
            else if (age >= 14 && age <= 18)
            {
                range = 3;
            }
            else if (age >= 19 && age <= 30)
            {
                range = 4;
            }
            else if (age >= 31 && age <= 50)
            {
                range = 5;
            }
            else
            {
                range = 6;
            }
            return range;
        }

    }
}
