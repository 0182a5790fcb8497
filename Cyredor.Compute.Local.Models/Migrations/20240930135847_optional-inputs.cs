/*
 * Adds two columns to the Inputs table so an input can be optional with a default value.
 * DefaultValue is nullable TEXT, IsOptional is a non-null INTEGER flag, and Down drops both,
 * losing any stored defaults.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Cyredor.Compute.Local.Models.Migrations
{
    /// <inheritdoc />
    public partial class optionalinputs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "DefaultValue",
                table: "Inputs",
                type: "TEXT",
                nullable: true);

            // A non-null column needs a value for rows already present; false marks every input
            // stored before this migration as required.
            migrationBuilder.AddColumn<bool>(
                name: "IsOptional",
                table: "Inputs",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DefaultValue",
                table: "Inputs");

            migrationBuilder.DropColumn(
                name: "IsOptional",
                table: "Inputs");
        }
    }
}
