/*
 * Holds account and plan details for a user. FromApiResult copies the user fields and then calls
 * UpdatePlan, which can also be called later to refresh just the plan fields. Both reject a null
 * response with ArgumentException.
 */
using System;
using Torsalor.Models;
using Torsalor.Utilities;

namespace Torsalor.Windows.Models
{
  public sealed class UserModel
  {
    public string Company { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public bool IsB2B { get; set; }

    public bool HasAlarms { get; set; }

    public string Plan { get; set; }

    public decimal Bandwidth { get; set; }

    public bool IsUnlimited { get; set; }

    public bool IsTrial { get; set; }

    public bool IsAnnual { get; set; }

    public PlanStatus Status { get; set; }

    public string RegistrationDate { get; set; }

    public string DueDate { get; set; }

    public void UpdatePlan(PlanResponse planResponse)
    {
      if (planResponse == null)
        throw new ArgumentException("planResponse");

      Plan = planResponse.name;
      Bandwidth = planResponse.bandwidth;
      // Plan flags are true only when the integer value is 1.
      IsUnlimited = planResponse.is_unlimited == 1;
      IsTrial = planResponse.is_trial == 1;
      IsAnnual = planResponse.is_annual == 1;
      // A status that doesn't parse falls back to default(PlanStatus), the enum's zero value.
      Status = planResponse.status.TryParseEnum<PlanStatus>().GetValueOrDefault();
      RegistrationDate = planResponse.registration_date;
      DueDate = planResponse.next_due_date;
    }

    public static UserModel FromApiResult(UserResponse userResponse, PlanResponse planResponse)
    {
      if (userResponse == null)
        throw new ArgumentException("userResponse");

      // The string flags count as set unless they are NullOrEmpty or "0"; for example, "1" or
      // "yes" gives true.
      var model = new UserModel
      {
        Company = userResponse.company_name,
        FirstName = userResponse.first_name,
        LastName = userResponse.last_name,
        Email = userResponse.email,
        IsB2B = !userResponse.is_b2b.NullOrEmpty() && userResponse.is_b2b != "0",
        HasAlarms = !userResponse.has_alarms.NullOrEmpty() && userResponse.has_alarms != "0"
      };

      // planResponse must also be non-null, or UpdatePlan throws here.
      model.UpdatePlan(planResponse);

      return model;
    }
  }
}
