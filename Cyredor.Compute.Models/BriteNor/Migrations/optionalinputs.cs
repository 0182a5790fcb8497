/*
 * Adds a nullable DefaultValue string column to Inputs on upgrade and removes it on downgrade,
 * matching the Input model in the paired snapshot.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BriteNor.Migrations
{
    /// <inheritdoc />
    public partial class optionalinputs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no value.
            migrationBuilder.AddColumn<string>(
                name: "DefaultValue",
                table: "Inputs",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored default values are lost.
            migrationBuilder.DropColumn(
                name: "DefaultValue",
                table: "Inputs");
        }
    }
}
