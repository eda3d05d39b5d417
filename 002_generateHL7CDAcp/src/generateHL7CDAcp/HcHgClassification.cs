/*
 * Classifies one examinee into an integer code from 1 to 4, using stored measurements and
 * questionnaire answers. The setters fill private fields that start as zero or empty, and both
 * judge methods read only those fields, so the setters a judgement depends on must be called
 * before it. JudgeMetabo combines a fat judgement with the count of positive lipid, pressure and
 * glucose groups. JudgeHgClass does the same with lower glucose cut-offs and a _bmi fallback,
 * feeds smoking and age into a stratification table, then turns results into 4 where zero or empty
 * inputs leave them open.
 */
namespace generateHL7CDAcp
{
public class HcHgClassification
{
    /// <summary>
    /// The three fukui values are checked in order: when _vfa is not positive, the first positive
    /// one of _fukui_1, _fukui_2 and _fukui_3 is judged.
    /// </summary>
    private float _fukui_1;
    private float _fukui_2;
    private float _fukui_3;
    private float _vfa;
    private float _bmi;
    
    /// <summary>
    /// A positive other reading overrides both numbered readings in either judge method. Which
    /// numbered reading wins over the other differs between the two methods.
    /// </summary>
    private int	_otherSbp;
    private int _sbp_1;
    private int _sbp_2;
    
    private int	_otherDbp;
    private int _dbp_1;
    private int _dbp_2;
    
    /// <summary>
    /// For these answers, "1" counts as positive, "" as unanswered, and any other text as answered
    /// but not positive.
    /// </summary>
    private string _bpDrug;
    private string _bsDrug;
    private string _chDrug;
    private string _smoking;
    
    /// <summary>
    /// A positive _fbs takes precedence, and _hba1c is compared only when _fbs is zero or negative.
    /// </summary>
    private int _fbs;
    private float _hba1c;
    private int _tg;
    private int _hdl;
    
    /// <summary>
    /// In the fukui range from 85 up to but not including 90, _sex "1" and "2" decide the result.
    /// Any other value makes that case return 4.
    /// </summary>
    private string _sex;
    private int _age;

    /// <summary>
    /// _hba1c and _age are not assigned here, so they start at the language default of 0.
    /// </summary>
    public HcHgClassification()
    {
        _fukui_1 = 0.0f;
        _fukui_2 = 0.0f;
        _fukui_3 = 0.0f;
        _vfa = 0.0f;
        _bmi = 0.0f;

        _otherSbp = 0;
        _sbp_1 = 0;
        _sbp_2 = 0;

        _otherDbp = 0;
        _dbp_1 = 0;
        _dbp_2 = 0;

        _bpDrug = "";
        _bsDrug = "";
        _chDrug = "";
        _smoking = "";
        
        _fbs = 0;
        
        _tg = 0;
        _hdl = 0;
        
        _sex = "";
    }

    public void setSexAge(string sex, int age)
    {
        _sex = sex;
        _age = age;
    }
    
    /// <summary>
    /// The bml parameter is stored as _bmi, which only JudgeHgClass reads.
    /// </summary>
    public void setFat(float vfa, float fukui_1, float fukui_2, float fukui_3, float bml)
    {
        _vfa = vfa;
        _fukui_1 = fukui_1;
        _fukui_2 = fukui_2;
        _fukui_3 = fukui_3;
        _bmi = bml;
    }
    
    public void setBP(int sbp_1, int sbp_2, int otherSbp, int dbp_1, int dbp_2, int otherDbp)
    {
        _sbp_1 = sbp_1;
        _sbp_2 = sbp_2;
        _otherSbp = otherSbp;
        
        _dbp_1 = dbp_1;
        _dbp_2 = dbp_2;
        _otherDbp = otherDbp;
    }
    
    public void setQAnswer(string bpDrug, string bsDrug, string chDrug, string smoking)
    {
        _bpDrug = bpDrug;
        _bsDrug = bsDrug;
        _chDrug = chDrug;
        _smoking = smoking;
    }

    public void setLabo(int fbs, float hba1c, int tg, int hdl)
    {
        _fbs = fbs;
        _hba1c = hba1c;
        _tg = tg;
        _hdl = hdl;
    }
    
    /// <summary>
    /// If the fat judgement is negative, this returns 3. Otherwise it returns 1 for two or more
    /// positive groups, 2 for one, and 3 for none. It returns 4 instead when fewer than two groups
    /// are positive and any group has missing data, or when the fat judgement itself lacks data.
    /// Example: fat positive, _tg 160, _hdl 50, sbp 120, dbp 70, _fbs 95, all drug answers "0".
    /// Only lipid is positive and no flag is set, so the result is 2.
    /// </summary>
    public int JudgeMetabo()
    {
        float threthold = 0;
        float value = 0;
        int judgeFat = 0;
        
        // A positive _vfa decides the fat judgement alone: 100 or more is positive. Only a zero or
        // negative _vfa falls back to the fukui values.
        if(_vfa > 0)
        {
            if(_vfa >= 100)
            {
                judgeFat = 1;
            }else
            {
                judgeFat = 0;
            }
        }else
        {
            // Each later assignment overwrites the one before it, so the first positive value
            // among _fukui_1, _fukui_2 and _fukui_3 is the one judged.
            if(_fukui_3 > 0)
            {
                value = _fukui_3;
            }
            if(_fukui_2 > 0)
            {
                value = _fukui_2;
            }
            if(_fukui_1 > 0)
            {
                value = _fukui_1;
            }
            
            // A value below 85 is negative and 90 or more is positive. In between, _sex "1" makes
            // it positive, "2" negative, and anything else returns 4. Example: 87 with _sex "2"
            // gives 0, and then the method returns 3 below.
            if(value > 0)
            {
                if(value < 85)
                {
                    judgeFat = 0;
                }else
                if(value >= 90)
                {
                    judgeFat = 1;
                }else
                {
                    if(_sex == "1")
                    {
                        threthold = 85;
                    }else
                    if(_sex == "2")
                    {
                        threthold = 90;
                    }else
                    {
                        return 4;
                    }
                    
                    if(value >= threthold)
                    {
                        judgeFat = 1;
                    }
                }
            }else
            {
                return 4;
            }
        }
        
        int judgeMetabo = 0;
        
        //メタボ関係
        int sbp = 0;
        // A reading of 0 means not measured. If all three readings are 0, the value stays 0, fails
        // both cut-offs, and only sets the missing flag.
        int dbp = 0;

        //その他 > 1回目 > 2回目
        if(_sbp_2 > 0)
        {
            sbp = _sbp_2;
        }
        if(_sbp_1 > 0)
        {
            sbp = _sbp_1;
        }
        if(_otherSbp > 0)
        {
            sbp = _otherSbp;
        }
        
        if(_dbp_2 > 0)
        {
            dbp = _dbp_2;
        }
        if(_dbp_1 > 0)
        {
            dbp = _dbp_1;
        }
        if(_otherDbp > 0)
        {
            dbp = _otherDbp;
        }
        
        //脂質異常 脂質系
        int judgeCh = 0;
        // The lipid group is positive when _tg is 150 or more, when _hdl is positive but under 40,
        // or when the drug answer is "1". A zero _hdl is treated as unmeasured, not as low.
        if(judgeCh == 0)
        {
            if(_tg >= 150)
            {
                judgeCh = 1;
            }
        }
        if(judgeCh == 0)
        {
            if(_hdl > 0 && _hdl < 40)
            {
                judgeCh = 1;
            }
        }
        if(judgeCh == 0)
        {
            if(_chDrug == "1")
            {
                judgeCh = 1;
            }
        }
        
        // The flag is set only for a negative group with a missing input, since that negative
        // result rests on incomplete data.
        bool judgeChFlag_1 = false;
        if(judgeCh == 0)
        {
            if(_tg == 0 || _hdl == 0 || _chDrug == "")
            {
                judgeChFlag_1 = true;
            }
        }
        
        //高血圧 血圧系
        int judgeBp = 0;
        if(judgeBp == 0)
        {
            // Either sbp of 130 or more or dbp of 85 or more is enough to make the pressure group
            // positive.
            if(sbp >= 130)
            {
                judgeBp = 1;
            }
        }
        if(judgeBp == 0)
        {
            if(dbp >= 85)
            {
                judgeBp = 1;
            }
        }
        if(judgeBp == 0)
        {
            if(_bpDrug == "1")
            {
                judgeBp = 1;
            }
        }
        
        bool judgeBpFlag_1 = false;
        if(judgeBp == 0)
        {
            if(sbp == 0 || dbp == 0 || _bpDrug == "")
            {
                judgeBpFlag_1 = true;
            }
        }

        //糖尿病 血糖系
        int judgeBs = 0;
        //後は実値での評価
        if(_fbs > 0)
        {
            // When _fbs is positive, _hba1c is ignored. For example, _fbs 100 with _hba1c 6.0
            // stays negative unless the drug answer is "1".
            if(judgeBs == 0)
            {
                if(_fbs >= 110)
                {
                    judgeBs = 1;
                }
            }
        }else
        {
            if(judgeBs == 0)
            {
                if(_hba1c >= 5.5) //HbA1cがJDS値，5.5が判定基準
                {
                    judgeBs = 1;
                }
            }
        }
        if(judgeBs == 0)
        {
            if(_bsDrug == "1")
            {
                judgeBs = 1;
            }
        }
        
        bool judgeBsFlag_1 = false;
        if(judgeBs == 0)
        {
            // The && binds tighter than ||, so data counts as missing when both lab values are
            // zero or the drug answer is empty. One lab value alone is enough.
            if(_fbs == 0 && _hba1c == 0 || _bsDrug == "")
            {
                judgeBsFlag_1 = true;
            }
        }

        // This is the number of positive groups, from 0 to 3.
        judgeMetabo = judgeCh + judgeBp + judgeBs;
        
        // A negative fat judgement returns 3 before any missing-data check, so absent lab or
        // pressure values cannot change it.
        if(judgeFat == 0)
        {
            return 3;
        }
        
        // With two or more positive groups, the result is 1 even when the third group has missing
        // data.
        if(judgeMetabo < 2)
        {
            if(judgeChFlag_1 || judgeBpFlag_1 ||  judgeBsFlag_1 )
            {
                return 4;
            }
        }
        
        if(judgeMetabo == 1)
        {
            return 2;
        }
        if(judgeMetabo >= 2)
        {
            return 1;
        }
        return 3;
    }
    
    /// <summary>
    /// Returns 3 at once when any drug answer is "1". Fat is 1 from _vfa or the fukui values. When
    /// that gives 0, fat becomes 2 for a _bmi of 25 or more and stays 0 otherwise, and the method
    /// returns 4 when _bmi is not positive. The table below sets risk from fat, the count of
    /// positive groups, smoking and age. The checks after the table may then replace risk with 4.
    /// </summary>
    public int JudgeHgClass()
    {
        float threthold = 0;
        float value = 0;
        
        if(_bpDrug == "1" || _bsDrug == "1" || _chDrug == "1")
        {
            //服薬治療中は判定不能
            return 3;
        }
        
        int judgeFat = 0;
        if(_vfa > 0)
        {
            if(_vfa >= 100)
            {
                judgeFat = 1;
            }else
            {
                judgeFat = 0;
            }
        }else
        {
            if(_fukui_3 > 0)
            {
                value = _fukui_3;
            }
            if(_fukui_2 > 0)
            {
                value = _fukui_2;
            }
            if(_fukui_1 > 0)
            {
                value = _fukui_1;
            }
            
            if(value > 0)
            {
                if(value < 85)
                {
                    judgeFat = 0;
                }else
                if(value >= 90)
                {
                    judgeFat = 1;
                }else
                {
                    if(_sex == "1")
                    {
                        threthold = 85;
                    }else
                    if(_sex == "2")
                    {
                        threthold = 90;
                    }else
                    {
                        return 4;
                    }
                    
                    if(value >= threthold)
                    {
                        judgeFat = 1;
                    }
                }
            }else
            {
                return 4;
            }
        }
        
        // This is reached only when _vfa or fukui gave a negative result. A zero _bmi then returns
        // 4, even though a fukui value was present.
        if(judgeFat == 0)
        {
            if(_bmi > 0)
            {
                if(_bmi >= 25)
                {
                    judgeFat = 2;
                }
            }else
            {
                return 4;
            }
        }

        int judgeMetabo = 0;
        
        //メタボ関係
        int sbp = 0;
        int dbp = 0;

        // Unlike JudgeMetabo, a positive _sbp_2 overrides _sbp_1 here, and _dbp_2 overrides
        // _dbp_1. A positive other reading still wins over both.
        if(_sbp_1 > 0)
        {
            sbp = _sbp_1;
        }
        if(_sbp_2 > 0)
        {
            sbp = _sbp_2;
        }
        if(_otherSbp > 0)
        {
            sbp = _otherSbp;
        }
        
        if(_dbp_1 > 0)
        {
            dbp = _dbp_1;
        }
        if(_dbp_2 > 0)
        {
            dbp = _dbp_2;
        }
        if(_otherDbp > 0)
        {
            dbp = _otherDbp;
        }
        
        //脂質異常 脂質系
        int judgeCh = 0;
        if(judgeCh == 0)
        {
            if(_tg >= 150)
            {
                judgeCh = 1;
            }
        }
        if(judgeCh == 0)
        {
            if(_hdl > 0 && _hdl < 40)
            {
                judgeCh = 1;
            }
        }
        if(judgeCh == 0)
        {
            if(_chDrug == "1")
            {
                judgeCh = 1;
            }
        }
        
        bool judgeChFlag_1 = false;
        if(judgeCh == 0)
        {
            if(_tg == 0 || _hdl == 0 || _chDrug == "")
            {
                judgeChFlag_1 = true;
            }
        }

        // The _2 flags mark any missing input in a group, whatever its result. The _1 flags do so
        // only for a negative group.
        bool judgeChFlag_2 = false;
        if(_chDrug == "" || _tg == 0 || _hdl == 0)
        {
            judgeChFlag_2 = true;
        }
        
        // The P flags mark a group whose lab values are present but whose drug answer is empty.
        bool judgeChPFlag_1 = false;
        if(_tg > 0 && _hdl > 0 && _chDrug == "")
        {
            judgeChPFlag_1 = true;
        }

        //高血圧 血圧系
        int judgeBp = 0;
        if(judgeBp == 0)
        {
            if(sbp >= 130)
            {
                judgeBp = 1;
            }
        }
        if(judgeBp == 0)
        {
            if(dbp >= 85)
            {
                judgeBp = 1;
            }
        }
        if(judgeBp == 0)
        {
            if(_bpDrug == "1")
            {
                judgeBp = 1;
            }
        }
        
        bool judgeBpFlag_1 = false;
        if(judgeBp == 0)
        {
            if(sbp == 0 || dbp == 0 || _bpDrug == "")
            {
                judgeBpFlag_1 = true;
            }
        }

        bool judgeBpFlag_2 = false;
        if(_bpDrug == "" || sbp == 0 || dbp == 0)
        {
            judgeBpFlag_2 = true;
        }
        
        bool judgeBpPFlag_1 = false;
        if(sbp > 0 && dbp > 0 && _bpDrug == "")
        {
            judgeBpPFlag_1 = true;
        }

        //糖尿病 血糖系
        int judgeBs = 0;
        //後は実値での評価
        if(_fbs > 0)
        {
            if(judgeBs == 0)
            {
                // The glucose cut-off of 100 is lower than JudgeMetabo's 110. As there, a positive
                // _fbs means _hba1c is not used.
                if(_fbs >= 100)
                {
                    judgeBs = 1;
                }
            }
        }else
        {
            if(judgeBs == 0)
            {
                if(_hba1c >= 5.2f) //HbA1cがJDS値，5.2が判定基準
                {
                    judgeBs = 1;
                }
            }
        }
        if(judgeBs == 0)
        {
            if(_bsDrug == "1")
            {
                judgeBs = 1;
            }
        }
        
        bool judgeBsFlag_1 = false;
        if(judgeBs == 0)
        {
            if(_fbs == 0 && _hba1c == 0 || _bsDrug == "")
            {
                judgeBsFlag_1 = true;
            }
        }

        bool judgeBsFlag_2 = false;
        if(_bsDrug == "" || _fbs == 0 && _hba1c == 0)
        {
            judgeBsFlag_2 = true;
        }
        
        bool judgeBsPFlag_1= false;
        // Here either lab value is enough, which matches the choice between fbs and HbA1c made
        // above.
        if(_fbs > 0 || _hba1c > 0)
        {
            if(_bsDrug == "")
            {
                judgeBsPFlag_1 = true;
            }
        }

        // Smoking becomes 1 for "1", -1 for an empty answer, and 0 for any other answer.
        int judgeSmoking = 0;
        
        if(_smoking == "1")
        {
            judgeSmoking = 1;
        }
        if(_smoking == "")
        {
            judgeSmoking = -1;
        }
        
        judgeMetabo = judgeCh + judgeBp + judgeBs;
        
        
        if(judgeFat == 0)
        {
            return 3;
        }
        
        if(_bsDrug == "1" || _chDrug == "1" || _bpDrug == "1")
        {
            return 3;
        }
        
        // Every combination that reaches the table sets risk, so risk ends between 1 and 4. A 4
        // from the table comes from an empty smoking answer or, in one row, from an _age of 0.
        int risk = -1;
        
        //リスク層別化表
        if(judgeFat == 1)
        {
            //f2以上
            if(judgeMetabo == 0)
            {
                risk = 3;
            }else
            if(judgeMetabo == 1)
            {
                if(judgeSmoking == 1)
                {
                    // The age bands give 1 for 40 to 64, 2 for 65 to 74, and 3 for any other age.
                    // Example: a smoker with one positive group, aged 70, gets 2.
                    if(_age >= 40 && _age <= 64)
                    {
                        risk = 1;
                    }else
                    if(_age >= 65 && _age <= 74)
                    {
                        risk = 2;
                    }
                    else
                    {
                        risk = 3;
                    }
                }else
                if(judgeSmoking == 0)
                {
                    risk = 2;
                }else
                {
                    risk = 4;
                }
            }else
            if(judgeMetabo >= 2)
            {
                if(_age >= 40 && _age <= 64)
                {
                    risk = 1;
                }else
                if(_age >= 65 && _age <= 74)
                {
                    risk = 2;
                }
                else
                {
                    risk = 3;
                }
            }
        }else
        if(judgeFat == 2)
        {
            //f1
            if(judgeMetabo == 0)
            {
                risk = 3;
            }else
            if(judgeMetabo == 1)
            {
                risk = 2;
            }else
            if(judgeMetabo == 2)
            {
                if(judgeSmoking == 1)
                {
                    if(_age == 0)
                    {
                        risk = 4;
                    }else
                    if(_age >= 40 && _age <= 64)
                    {
                        risk = 1;
                    }else
                    if(_age >= 65 && _age <= 74)
                    {
                        risk = 2;
                    }
                    else
                    {
                        risk = 3;
                    }
                }else
                if(judgeSmoking == 0)
                {
                    risk = 2;
                }else
                {
                    risk = 4;
                }
            }else
            if(judgeMetabo >= 3)
            {
                if(_age >= 40 && _age <= 64)
                {
                    risk = 1;
                }else
                if(_age >= 65 && _age <= 74)
                {
                    risk = 2;
                }
                else
                {
                    risk = 3;
                }
            }
        }

        // When all three groups have complete inputs and the smoking answer is empty, the table
        // result is returned unchanged.
        if(judgeChFlag_2 == false && judgeBpFlag_2 == false && judgeBsFlag_2 == false && judgeSmoking == -1)
        {
            return risk;
        }
        
        if(risk == 4)
        {
            return 4;
        }
        // A 3 stays 3 when every group has lab values but no drug answer. Otherwise, a group with
        // an answered drug question but a zero lab or pressure value turns it into 4.
        if(risk == 3)
        {
            if(judgeChPFlag_1)
            {
                if(judgeBpPFlag_1)
                {
                    if(judgeBsPFlag_1)
                    {
                        return risk;
                    }
                }
            }
            
            //1項目以上の服薬が確認されている場合、モザイクにしない
            if(judgeChFlag_2 && _chDrug != "" ||
               judgeBpFlag_2 && _bpDrug != "" ||
               judgeBsFlag_2 && _bsDrug != "" )
            {
                return 4;
            }
        }
        
        
        // Results 1 and 2 need all three drug answers, and any empty answer gives 4.
        if(risk == 1 || risk == 2)
        {
            if(_chDrug == "" || _bpDrug == "" || _bsDrug == "")
            {
                return 4;
            }
        }
        
        if(risk == 1)
        {
            return risk;
        }
        
        // A 2 in the 65 to 74 band is kept. Other 2s and any remaining 3s go on to the
        // missing-data checks below.
        if(risk == 2 && _age >= 65 && _age <= 74 )
        {
            return risk;
        }

        
        if(judgeChFlag_1 == false && judgeBpFlag_1 == false && judgeBsFlag_1 == false)
        {
            return risk;
        }

        
        // Reaching this point means at least one _1 flag is set, since the check above returns
        // otherwise. A fat judgement of 1 therefore ends in 4.
        if(judgeFat == 1)
        {
            if(judgeChFlag_1 ==true || judgeBpFlag_1 == true || judgeBsFlag_1 == true)
            {
                return 4;
            }
            return risk;
        }
        
        if(judgeFat == 2)
        {
            if(judgeMetabo == 0)
            {
                return 4;
            }
            
            // missCount is the number of negative groups with missing inputs. Example: with one
            // positive group and missCount 1, a smoking answer other than "1" keeps risk, while
            // "1" or an empty answer gives 4.
            int missCount = 0;
            if(judgeChFlag_1)
            {
                missCount++;
            }
            if(judgeBpFlag_1)
            {
                missCount++;
            }
            if(judgeBsFlag_1)
            {
                missCount++;
            }
            
            if(judgeMetabo == 1)
            {
                if(missCount == 2)
                {
                    return 4;
                }else
                if(missCount == 1)
                {
                    if(judgeSmoking == 0)
                    {
                        return risk;
                    }
                    return 4;
                }
                return risk;
            }else
            if(judgeMetabo == 2)
            {
                // With two positive groups, if the single negative group has any missing input,
                // the result is 4.
                if(missCount == 1)
                {
                    return 4;
                }
                return risk;
            }
            return risk;
        }
        
        return risk;
    }
    
}

}
