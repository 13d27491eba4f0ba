namespace FireFormInterfaces
{
    /// <summary>
    /// The payer of a form, whatever its own property names are.
    /// </summary>
    public interface IFireFormPayer
    {
        string TinNumber { get; set; }
        string Name { get; set; }
        string StreetAddress { get; set; }
        string StreetAddress2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Country { get; set; }
        string PostalCode { get; set; }
        string PhoneNumber { get; set; }
        string Email { get; set; }
    }

    /// <summary>
    /// The recipient of a form, whatever its own property names are.
    /// </summary>
    public interface IFireFormRecipient
    {
        string TinNumber { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Suffix { get; set; }
        string StreetAddress1 { get; set; }
        string StreetAddress2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Country { get; set; }
        string PostalCode { get; set; }
        string PhoneNumber { get; set; }
        string Email { get; set; }
    }
}
