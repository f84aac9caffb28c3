/*
 * Describes one consultation item as settable data: an id and type, plus optional free text, a
 * label/value pair, several coded medical terms, a numeric reading with unit and range, and a
 * date. Nothing here ties a given Type to which of these members are filled.
 */
using System;
using System.Collections.Generic;

namespace valviRel.Shared.DTO.AmbientScribe;

public class ConsultationItemDto
{
    public Guid Id { get; set; }

    public ConsultationItemTypeEnum Type { get; set; }

    public string FreeText { get; set; }
    
    public string TextLabel { get; set; }

    public string TextValue { get; set; }

    /// <summary>
    /// A list, so one item can carry several codes, and each code names its own scheme.
    /// </summary>
    public List<MedicalCodeDto> CodedTerm { get; set; }

    public NumericItemDto NumericItem { get; set; }

    public DateTime? Date { get; set; }
}

public class MedicalCodeDto
{
    public string Code { get; set; }
    
    public SchemeEnum CodeScheme { get; set; }

    public string Term { get; set; }
    
    public string DescriptionId { get; set; }
}

public class NumericItemDto
{
    public double Value { get; set; }

    public UnitEnum Unit { get; set; }

    /// <summary>
    /// Kept as free text, not an enum, so any operator string passes through unchanged.
    /// </summary>
    public string NumericOperator { get; set; }
    
    public double? NumericMinimum { get; set; }
    public double? NumericMaximum { get; set; }
}
