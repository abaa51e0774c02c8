using System;
using DataProviders.Enums;

namespace VisioTask
{
    public class PriorityCalculator
    {
        const double urgencyWeight = 5;
        const double importanceWeight = 10;
        const double riskWeight = 5;
        const double difficultyWeight = 1;

        const double urgencyW4Weight = 20;
        const double riskW4Weight = 20;
        const double statusWeight = 15;
        const double difficultyW4Weight = 7;
        const double numberOfEmailsWeight = 1;

        const double lowLimit = 39.5;
        const double mediumLimit = 47.5;
        const double highLimit = 59.5;

        /// <summary>
        /// Enum values are taken as 0-based and shifted to 1-based levels. Difficulty is inverted:
        /// level 0 adds 2, level 2 adds 0.
        /// </summary>
        public static PriorityConst CalculatePriority(ImportanceConst importance, DifficultyConst difficulty, UrgencyConst urgency, RiskConst risk)
        {
            try
            {
                // With every input at 1: 2*10 + 2*5 + 1*1 + 2*5 = 41. That falls between 39.5 and
                // 47.5, giving medium.
                double score =
                        ((int)importance + 1) * importanceWeight +
                        ((int)urgency + 1) * urgencyWeight +
                        (3 - ((int)difficulty + 1)) * difficultyWeight +
                        ((int)risk + 1) * riskWeight;
    
                // The weights are whole numbers, so scores are whole numbers. The .5 limits keep
                // each boundary unambiguous.
                if (score <= lowLimit)
                    return PriorityConst.low;
                else
                    if (score <= mediumLimit)
                        return PriorityConst.medium;
                    else
                        if (score <= highLimit)
                            return PriorityConst.high;
                        else
                            return PriorityConst.veryHigh;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "CalculatePriority", true);
            }

            // Reached only after an exception. veryHigh is the fallback.
            return PriorityConst.veryHigh;
        }

        /// <summary>
        /// Status is a percentage: 100 adds 0 and 0 adds 15. For example, urgency 0, risk 0, status
        /// 50, difficulty 0 and 3 emails give 20 + 20 + 7.5 + 14 + 3 = 64.5. Returns 0 on failure.
        /// </summary>
        public static double CalculateWeight(UrgencyConst urgency, RiskConst risk, double status, DifficultyConst difficulty, double numberOfEmails)
        {
            double weight = 0;

            try
            {
                weight = ((int)urgency + 1) * urgencyW4Weight +
                        ((int)risk + 1) * riskW4Weight +
                        (1 - status/100) * statusWeight +
                        (3 - ((int)difficulty + 1)) * difficultyW4Weight +
                        numberOfEmails * numberOfEmailsWeight;

            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "", true);                
            }

            return weight;
        }
    }
}
