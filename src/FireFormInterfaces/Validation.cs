namespace FireFormInterfaces
{
    public interface IId
    {
        long Id { get; set; }
    }

    public interface IFormValidation
    {
        ValidationResult Validate();
    }

    /// <summary>
    /// The outcome of one check on one field.
    /// </summary>
    public class ValidatorResult
    {
        public ValidatorResult(bool isValid, string message, string field)
        {
            IsValid = isValid;
            Message = message;
            Field = field;
        }

        public bool IsValid { get; }

        public string Message { get; }

        public string Field { get; }
    }

    /// <summary>
    /// The results of one field, grouped under the field's name.
    /// </summary>
    public class ValidatorGroup<TKey, TValue>
    {
        public TKey field;

        public TValue validators;

        public ValidatorGroup(TKey key, TValue value)
        {
            field = key;
            validators = value;
        }
    }

    /// <summary>
    /// The summary of a record's validation; Id is the record's.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(long id, bool isValid, string message)
        {
            Id = id;
            IsValid = isValid;
            Message = message;
        }

        public long Id { get; }

        public bool IsValid { get; }

        public string Message { get; }
    }
}
