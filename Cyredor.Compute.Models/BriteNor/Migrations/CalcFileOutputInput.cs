/*
 * Adds a nullable boolean HasFileOutputs column to the Calcs table when applied, and drops it
 * again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace BriteNor.Migrations
{
    public partial class CalcFileOutputInput : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Calcs rows need no default and read as null until set.
            migrationBuilder.AddColumn<bool>(
                name: "HasFileOutputs",
                table: "Calcs",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "HasFileOutputs",
                table: "Calcs");
        }
    }
}
