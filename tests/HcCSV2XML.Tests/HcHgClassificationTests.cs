/*
 * Calls HcHgClassification directly and checks its metabolic-syndrome judgement and guidance
 * level. The inline comments read 1 as meeting the criteria or as active support, 2 as
 * motivational support and 3 as not applicable, and the cases expect 4 when the waist or HDL is
 * zero.
 */
using generateHL7CDAcp;
using Xunit;

namespace HcCSV2XML.Tests
{
    public class HcHgClassificationTests
    {
        /// <summary>
        /// Blood pressure, BMI and lab values stay fixed; only sex, age, waist and the first
        /// questionnaire answer vary.
        /// </summary>
        private static HcHgClassification Make(string sex, int age, float waist, string bpDrug)
        {
            HcHgClassification c = new HcHgClassification();
            c.setSexAge(sex, age);
            c.setFat(0f, waist, 0f, 0f, 26.1f);
            c.setBP(138, 0, 0, 86, 0, 0);
            c.setQAnswer(bpDrug, "2", "2", "1");
            c.setLabo(105, 5.8f, 160, 45);
            return c;
        }

        [Fact]
        public void MetabolicSyndromeAndGuidanceLevel()
        {
            HcHgClassification c = Make("1", 52, 90.5f, "2");
            Assert.Equal(1, c.JudgeMetabo());       // 基準該当
            Assert.Equal(1, c.JudgeHgClass());      // 積極的支援

            Assert.Equal(2, Make("1", 70, 90.5f, "2").JudgeHgClass());   // 65～74歳は動機付け支援
            Assert.Equal(3, Make("1", 52, 90.5f, "1").JudgeHgClass());   // 服薬中は対象外
            Assert.Equal(1, Make("1", 52, 87f, "2").JudgeMetabo());      // 男性は腹囲85以上
            Assert.Equal(3, Make("2", 52, 87f, "2").JudgeMetabo());      // 女性は腹囲90未満なら非該当

            c = Make("1", 52, 0f, "2");                                   // 腹囲がない
            Assert.Equal(4, c.JudgeMetabo());
            Assert.Equal(4, c.JudgeHgClass());

            c = Make("1", 52, 90.5f, "2");                                // ＨＤＬがない
            c.setQAnswer("2", "2", "2", "2");
            // Calling the setters again replaces the earlier values, and an HDL of 0 counts as
            // missing.
            c.setLabo(90, 5.8f, 100, 0);
            Assert.Equal(4, c.JudgeMetabo());
            Assert.Equal(4, c.JudgeHgClass());
        }
    }
}
