/*
 * Intersection, containment and curve-construction routines for a plane-geometry module, working
 * on raw double pointers where each point is consecutive doubles x, y and a third value.
 * Interseccion intersects two lines or segments, InterseccionCirculo a line or segment with a
 * circle, and InterseccionArco filters the circle result against an arc's end points and side.
 * PuntoEnPoligono tests a point against a packed vertex array. CentroCurva, CentroArco and
 * AcimutTangente build centres and azimuths in units of 400 per full turn. The routines keep no
 * state between calls: geo is only passed on to the distance, azimuth and Radiar helpers, and
 * every result goes out through caller-supplied pointers.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1 {
	/// <summary>
	/// Intersects rec1-rec2 with seg1-seg2 and writes x, y and a zeroed third value to result. Each
	/// mode selects a behaviour: 4 treats that pair as an unbounded line, 0 excludes both end
	/// points, 2 excludes only the first and 3 only the second. precision is an absolute tolerance
	/// for end-point matches and on-segment tests.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool Interseccion(CGeometria* geo, double* rec1, double* rec2, double* seg1, double* seg2, double* result, sbyte recMode, sbyte segMode, double precision) {
		*result = (double) 0;
		*(result + 1) = (double) 0;
		*(result + 2) = (double) 0;
		// Both values are y differences, so an exact zero in both sends two horizontal inputs to a
		// branch that compares x values only.
		double baserec = *(rec2 + 1) - *(rec1 + 1);
		double baseseg = *(seg2 + 1) - *(seg1 + 1);
		// Horizontal pairs intersect only on the same y. If only one pair is horizontal, the
		// general branch handles it.
		if (baserec == (double) 0 & baseseg == (double) 0) {
			if (*(rec1 + 1) != *(seg1 + 1)) {
				return false;
			} else {
				// For an unbounded rec the answer is seg2.x, switched to seg1.x when rec's ends
				// lie within precision of seg2.x, so the returned point avoids a shared end. This
				// returns true without any overlap check.
				if (recMode == 4) {
					*result = *seg2;
					if ((*rec1 + precision > *seg2) & (*rec1 - precision < *seg2) | (*rec2 + precision > *seg2) & (*rec2 - precision < *seg2)) {
						*result = *seg1;
					}
					*(result + 1) = *(seg1 + 1);
					return true;
				} else {
					if (segMode == 4) {
						*result = *rec2;
						if ((*seg1 + precision > *rec2) & (*seg1 - precision < *rec2) | (*seg2 + precision > *rec2) & (*seg2 - precision < *rec2)) {
							*result = *rec1;
						}
						*(result + 1) = *(seg1 + 1);
						return true;
					} else {
						// Bounded overlap along x returns the first candidate found: seg1, then
						// seg2, then rec's lower-x end if seg spans it. These tests are inclusive
						// and use no tolerance.
						if (*rec2 > *rec1) {
							if (*seg1 >= *rec1 & *seg1 <= *rec2) {
								*result = *seg1;
								*(result + 1) = *(seg1 + 1);
								return true;
							} else {
								if (*seg2 >= *rec1 & *seg2 <= *rec2) {
									*result = *seg2;
									*(result + 1) = *(seg2 + 1);
									return true;
								} else {
									if (*seg1 < *seg2) {
										if (*seg1 <= *rec1 & *seg2 >= *rec1) {
											*result = *rec1;
											*(result + 1) = *(rec1 + 1);
											return true;
										}
									} else {
										if (*seg2 <= *rec1 & *seg1 >= *rec1) {
											*result = *rec1;
											*(result + 1) = *(rec1 + 1);
											return true;
										}
									}
								}
							}
						} else {
							if (*seg1 >= *rec2 & *seg1 <= *rec1) {
								*result = *seg1;
								*(result + 1) = *(seg1 + 1);
								return true;
							} else {
								if (*seg2 >= *rec2 & *seg2 <= *rec1) {
									*result = *seg2;
									*(result + 1) = *(seg2 + 1);
									return true;
								} else {
									if (*seg1 < *seg2) {
										if (*seg1 <= *rec2 & *seg2 >= *rec2) {
											*result = *rec2;
											*(result + 1) = *(rec2 + 1);
											return true;
										}
									} else {
										if (*seg2 <= *rec2 & *seg1 >= *rec2) {
											*result = *rec2;
											*(result + 1) = *(rec2 + 1);
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
		} else {
			// These are negated x differences, so each line satisfies base*x + normal*y = det
			// below.
			double normalrec = -(*rec2 - *rec1);
			double normalseg = -(*seg2 - *seg1);
			// Both pairs are vertical. This mirrors the horizontal branch, with x and y swapped.
			if (normalrec == (double) 0 & normalseg == (double) (0)) {
				if (*rec1 != *seg1) {
					return false;
				} else {
					if (recMode == 4) {
						*result = *seg1;
						*(result + 1) = *(seg2 + 1);
						if ((*(rec1 + 1) + precision > *(seg2 + 1)) & (*(rec1 + 1) - precision < *(seg2 + 1)) | (*(rec2 + 1) + precision > *(seg2 + 1)) & (*(rec2 + 1) - precision < *(seg2 + 1))) {
							*(result + 1) = *(seg1 + 1);
						}
						return true;
					} else {
						if (segMode == 4) {
							*result = *seg1;
							*(result + 1) = *(rec2 + 1);
							if ((*(seg1 + 1) + precision > *(rec2 + 1)) & (*(seg1 + 1) - precision < *(rec2 + 1)) | (*(seg2 + 1) + precision > *(rec2 + 1)) & (*(seg2 + 1) - precision < *(rec2 + 1))) {
								*(result + 1) = *(rec1 + 1);
							}
							return true;
						} else {
							if (*(rec2 + 1) > *(rec1 + 1)) {
								if (*(seg1 + 1) >= *(rec1 + 1) & *(seg1 + 1) <= *(rec2 + 1)) {
									*result = *seg1;
									*(result + 1) = *(seg1 + 1);
									return true;
								} else {
									if (*(seg2 + 1) >= *(rec1 + 1) & *(seg2 + 1) <= *(rec2 + 1)) {
										*result = *seg2;
										*(result + 1) = *(seg2 + 1);
										return true;
									} else {
										if (*(seg1 + 1) < *(seg2 + 1)) {
											if (*(seg1 + 1) <= *(rec1 + 1) & *(seg2 + 1) >= *(rec1 + 1)) {
												*result = *rec1;
												*(result + 1) = *(rec1 + 1);
												return true;
											}
										} else {
											if (*(seg2 + 1) <= *(rec1 + 1) & *(seg1 + 1) >= *(rec1 + 1)) {
												*result = *rec1;
												*(result + 1) = *(rec1 + 1);
												return true;
											}
										}
									}
								}
							} else {
								if (*(seg1 + 1) >= *(rec2 + 1) & *(seg1 + 1) <= *(rec1 + 1)) {
									*result = *seg1;
									*(result + 1) = *(seg1 + 1);
									return true;
								} else {
									if (*(seg2 + 1) >= *(rec2 + 1) & *(seg2 + 1) <= *(rec1 + 1)) {
										*result = *seg2;
										*(result + 1) = *(seg2 + 1);
										return true;
									} else {
										if (*(seg1 + 1) < *(seg2 + 1)) {
											if (*(seg1 + 1) <= *(rec2 + 1) & *(seg2 + 1) >= *(rec2 + 1)) {
												*result = *rec2;
												*(result + 1) = *(rec2 + 1);
												return true;
											}
										} else {
											if (*(seg2 + 1) <= *(rec2 + 1) & *(seg1 + 1) >= *(rec2 + 1)) {
												*result = *rec2;
												*(result + 1) = *(rec2 + 1);
												return true;
											}
										}
									}
								}
							}
							return false;
						}
					}
				}
			} else {
				// detRC and detAB are the right-hand sides of the line equations baserec*x +
				// normalrec*y = detRC and baseseg*x + normalseg*y = detAB.
				double detRC = *rec1 * (*(rec2 + 1) - *(rec1 + 1)) - *(rec1 + 1) * (*rec2 - *rec1);
				double detAB = *seg1 * (*(seg2 + 1) - *(seg1 + 1)) - *(seg1 + 1) * (*seg2 - *seg1);
				// parcial is the determinant of that 2x2 system, i.e. the cross product of the two
				// directions. Example: rec (0,0)-(2,0) and seg (1,-1)-(1,1) give parcial 4, detRC
				// 0 and detAB 2, so Cramer's rule below yields (1,0).
				double parcial = baserec * normalseg - normalrec * baseseg;
				if (parcial < 0.0000001 & parcial > -.0000001) {
					// A near-zero determinant means the lines are parallel. They are kept only if
					// seg1 lies within precision of rec's line, i.e. they are collinear.
					parcial = Math.Abs(DistanciaRecta(geo, rec1, rec2, *seg1, *(seg1 + 1)));
					if (parcial > precision) {
						return false;
					} else {
						if (recMode == 4) {
							*result = *seg2;
							*(result + 1) = *(seg2 + 1);
							if ((*rec1 + precision > *seg2 & *rec1 - precision < *seg2) | (*rec2 + precision > *seg2 & *rec2 - precision < *seg2)) {
								*result = *seg1;
								*(result + 1) = *(seg1 + 1);
							}
							return true;
						} else {
							if (segMode == 4) {
								*result = *rec2;
								*(result + 1) = *(rec2 + 1);
								if ((*seg1 + precision > *rec2 & *seg1 - precision < *rec2) | (*seg2 + precision > *rec2 & *seg2 - precision < *rec2)) {
									*result = *rec1;
									*(result + 1) = *(rec1 + 1);
								}
								return true;
							} else {
								// For two collinear bounded segments, the variables are reused for
								// end-to-end distances. detRC is rec's length and normalseg is
								// seg's length.
								baserec = Distancia(geo, rec1, seg1);
								normalrec = Distancia(geo, rec2, seg1);
								detRC = Distancia(geo, rec1, rec2);
								baseseg = Distancia(geo, rec2, seg2);
								normalseg = Distancia(geo, seg1, seg2);
								// When seg1 coincides with rec1 and seg2 lies a full |rec|+|seg|
								// from rec2, the segments meet only at that point and point away
								// from each other. This case returns false.
								if (baserec < precision & baserec > -precision & normalrec < detRC + precision & normalrec > detRC - precision & baseseg < detRC + normalseg + precision & baseseg > detRC + normalseg - precision) {
									return false;
								} else {
									baseseg = Distancia(geo, rec1, seg2);
									// This is the same test with seg1 at rec2. Otherwise, seg1 is
									// returned, including its third value, when its distances to
									// both rec ends sum to rec's length.
									if (normalrec < precision & normalrec > -precision & baserec < detRC + precision & baserec > detRC - precision & baseseg < detRC + normalseg + precision & baseseg > detRC + normalseg - precision) {
										return false;
									} else if (baserec + normalrec < detRC + precision & baserec + normalrec > detRC - precision) {
										*result = *seg1;
										*(result + 1) = *(seg1 + 1);
										*(result + 2) = *(seg1 + 2);
										return true;
									} else {
										// The seg2 end gets the same three tests. If neither seg
										// end lies on rec, the result is false.
										baserec = Distancia(geo, rec1, seg2);
										normalrec = Distancia(geo, rec2, seg2);
										baseseg = Distancia(geo, rec2, seg1);
										normalseg = Distancia(geo, seg1, seg2);
										if (baserec < precision & baserec > -precision & normalrec < detRC + precision & normalrec > detRC - precision & baseseg < detRC + normalseg + precision & baseseg > detRC + normalseg - precision) {
											return false;
										} else {
											baseseg = Distancia(geo, rec1, seg1);
											if (normalrec < precision & normalrec > -precision & baserec < detRC + precision & baserec > detRC - precision & baseseg < detRC + normalseg + precision & baseseg > detRC + normalseg - precision) {
												return false;
											} else if (baserec + normalrec < detRC + precision & baserec + normalrec > detRC - precision) {
												*result = *seg2;
												*(result + 1) = *(seg2 + 1);
												*(result + 2) = *(seg2 + 2);
												return true;
											} else {
												return false;
											}
										}
									}
								}
							}
						}
					}
				} else {
					*result = (detRC * normalseg - normalrec * detAB) / parcial;
					*(result + 1) = (baserec * detAB - detRC * baseseg) / parcial;
					*(result + 2) = (double) 0;
					// The candidate point is rejected when it matches an end point that the mode
					// excludes: rec1 for modes 0 and 2, rec2 for modes 0 and 3.
					if (*result + precision > *rec1 & *result - precision < *rec1 & *(result + 1) + precision > *(rec1 + 1) & *(result + 1) - precision < *(rec1 + 1)) {
						if (recMode == 0 | recMode == 2) {
							return false;
						}
					}
					if (*result + precision > *rec2 & *result - precision < *rec2 & *(result + 1) + precision > *(rec2 + 1) & *(result + 1) - precision < *(rec2 + 1)) {
						if (recMode == 0 | recMode == 3) {
							return false;
						}
					}
					if (*result + precision > *seg1 & *result - precision < *seg1 & *(result + 1) + precision > *(seg1 + 1) & *(result + 1) - precision < *(seg1 + 1)) {
						if (segMode == 0 | segMode == 2) {
							return false;
						}
					}
					if (*result + precision > *seg2 & *result - precision < *seg2 & *(result + 1) + precision > *(seg2 + 1) & *(result + 1) - precision < *(seg2 + 1)) {
						if (segMode == 0 | segMode == 3) {
							return false;
						}
					}
					// For a bounded rec, the point must lie within precision of the segment.
					// Neither end distance may exceed the length, and their sum may not exceed it
					// either.
					if (recMode != 4) {
						normalrec = Distancia(geo, rec1, rec2);
						normalseg = Distancia(geo, rec1, result);
						detRC = Distancia(geo, rec2, result);
						if (normalseg > normalrec | detRC > normalrec) {
							if (normalseg > normalrec & normalseg > normalrec + precision) {
								return false;
							} else if (detRC > normalrec & detRC > normalrec + precision) {
								return false;
							}
						} else if (normalseg + detRC > normalrec + precision) {
							return false;
						}
					}
					// This repeats the on-segment check for seg, with baseseg holding its length.
					if (segMode != 4) {
						baseseg = Distancia(geo, seg1, seg2);
						detRC = Distancia(geo, seg1, result);
						detAB = Distancia(geo, seg2, result);
						if (detRC > baseseg | detAB > baseseg) {
							if (detRC > baseseg & detRC > baseseg + precision) {
								return false;
							} else if (detAB > baseseg & detAB > baseseg + precision) {
								return false;
							}
						} else if (detRC + detAB > baseseg + precision) {
							return false;
						}
					}
					return true;
				}
			}
		}
		// Reached when a horizontal or vertical overlap search finds no shared point.
		return false;
	}

	/// <summary>
	/// Intersects the line through rec and seg with the circle of radius rs around center and
	/// returns the number of points found (0, 1 or 2). When recta is false, the line is bounded to
	/// rec-seg, and v1 excludes ends as in Interseccion (0 both, 2 rec, 3 seg). p1 always receives
	/// the first accepted point.
	/// </summary>
	internal static unsafe sbyte InterseccionCirculo(CGeometria* geo, double* rec, double* seg, double rs, double* center, double* p1, double* p2, [MarshalAs(UnmanagedType.U1)] bool recta, sbyte v1) {
		*(p1 + 2) = (double) 0;
		*(p1 + 1) = (double) 0;
		*p1 = (double) 0;
		*(p2 + 2) = (double) 0;
		*(p2 + 1) = (double) 0;
		*p2 = (double) 0;
		// The line in the form baserec*x + normalrec*y + detRC = 0, built from dy and -dx.
		double baserec = *(seg + 1) - *(rec + 1);
		double normalrec = *rec - *seg;
		double detRC = -*rec * (*(seg + 1) - *(rec + 1)) + *(rec + 1) * (*seg - *rec);
		double aux0 = 0;
		double mid = 0;
		// A line with |dy| under 0.001 is treated as horizontal at the average y of its two ends.
		if (Math.Abs(baserec) < 0.001) {
			baserec = (double) 0;
			mid = *(rec + 1) + (*(seg + 1) - *(rec + 1)) / 2;
		}
		// These are the circle coefficients of x^2 + y^2 + y*X + x*Y + c = 0. The variable named y
		// multiplies X and x multiplies Y.
		double y = -2 * *center;
		double x = -2 * *(center + 1);
		double c = *center * *center + *(center + 1) * *(center + 1) - rs * rs;
		double aux3, aux4, aux5, d, e;
		// Returns 0 when the line is treated as horizontal and its two ends also share an exact x.
		if (baserec == 0 & normalrec == (double) 0) {
			return 0;
		} else {
			if (baserec == 0) {
				aux3 = 1;
				aux4 = y;
				d = mid * mid + x * mid + c;
			} else {
				// Substitutes X = -(normalrec*Y + detRC)/baserec into the circle and multiplies
				// through by baserec^2, giving a quadratic in Y. The horizontal branch instead
				// solves for X at Y = mid.
				aux3 = normalrec * normalrec + baserec * baserec;
				aux4 = 2 * normalrec * detRC - baserec * y * normalrec + x * baserec * baserec;
				d = detRC * detRC - y * detRC * baserec + baserec * baserec * c;
			}
			// Example: ends (0,0)-(10,0) and center (5,0) with rs 2 give aux3 1, aux4 -10 and d
			// 21. The discriminant is 16, so p1 = (7,0) and p2 = (3,0).
			aux0 = aux4 * aux4 - 4 * aux3 * d;
			if (aux0 < 0) {
				return 0;
			} else {
				if (baserec == 0) {
					aux5 = mid;
				} else {
					aux5 = (-aux4 + Math.Sqrt(aux0)) / (2 * aux3);
				}
				*(p1 + 1) = aux5;
				if (baserec == 0) {
					aux5 = (-aux4 + Math.Sqrt(aux0)) / (2 * aux3);
				} else {
					aux5 = -(normalrec * *(p1 + 1) + detRC) / baserec;
				}
				*p1 = aux5;
				// The computed point and its azimuth from center go to Radiar with radius |rs|,
				// which rebuilds p1 from center along that azimuth at exactly that distance.
				Radiar(geo, p1, center, Math.Abs(rs), Acimut(geo, center, p1));
				bool c1 = true;
				// For a segment, a point within 0.001 of an excluded end is dropped, and so is a
				// point whose end distances do not sum to the segment length within 0.001.
				if (!recta) {
					e = Distancia(geo, rec, p1);
					aux5 = Distancia(geo, seg, p1);
					d = Distancia(geo, rec, seg);
					if (e < 0.001 | aux5 < 0.001) {
						if (v1 == 2 | v1 == 0) {
							if (e < 0.001) {
								c1 = false;
							}
						}
						if (v1 == 3 | v1 == 0) {
							if (aux5 < 0.001) {
								c1 = false;
							}
						}
					} else if (e + aux5 + 0.001 > d & e + aux5 - 0.001 < d) {
						if (v1 == 2 | v1 == 0) {
							if (e < 0.001) {
								c1 = false;
							}
						}
						if (v1 == 3 | v1 == 0) {
							if (aux5 < 0.001) {
								c1 = false;
							}
						}
					} else {
						c1 = false;
					}
				}
				// An exact zero discriminant is a tangent point, so only p1 is produced.
				if (aux0 == 0) {
					if (c1) {
						return 1;
					} else {
						return 0;
					}
				} else {
					if (baserec == 0) {
						aux5 = mid;
					} else {
						aux5 = (-aux4 - Math.Sqrt(aux0)) / (2 * aux3);
					}
					*(p2 + 1) = aux5;
					if (baserec == 0) {
						aux5 = (-aux4 - Math.Sqrt(aux0)) / (2 * aux3);
					} else {
						aux5 = -(normalrec * *(p2 + 1) + detRC) / baserec;
					}
					*p2 = aux5;
					Radiar(geo, p2, center, Math.Abs(rs), Acimut(geo, center, p2));
					bool c2 = true;
					if (!recta) {
						e = Distancia(geo, rec, p2);
						aux5 = Distancia(geo, seg, p2);
						if (e < 0.001 | aux5 < 0.001) {
							if (v1 == 2 | v1 == 0) {
								if (e < 0.001) {
									c2 = false;
								}
							}
							if (v1 == 3 | v1 == 0) {
								if (aux5 < 0.001) {
									c2 = false;
								}
							}
						} else if (e + aux5 + 0.001 > d & e + aux5 - 0.001 < d) {
							if (v1 == 2 | v1 == 0) {
								if (e < 0.001) {
									c2 = false;
								}
							}
							if (v1 == 3 | v1 == 0) {
								if (aux5 < 0.001) {
									c2 = false;
								}
							}
						} else {
							c2 = false;
						}
					}
					// If only p2 passes, it is copied into p1 so that a count of 1 always refers
					// to p1. p2 keeps its computed values either way.
					if (c1 == false & c2 == false) {
						return 0;
					} else if (c1 == true & c2 == false) {
						return 1;
					} else if (c1 == true & c2 == true) {
						return 2;
					} else {
						*p1 = *p2;
						*(p1 + 1) = *(p2 + 1);
						*(p1 + 2) = *(p2 + 2);
						return 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Intersects segment pb-pe (end rule v2) with an arc of radius |r| about center running from
	/// ps to pa, and returns the count in p1/p2 as in InterseccionCirculo. v1 excludes arc ends: 0
	/// both, 2 ps, 3 pa.
	/// </summary>
	internal static unsafe sbyte InterseccionArco(CGeometria* geo, double* center, double r, double rs, double* ps, double* pa, double* pb, double* pe, double* p1, double* p2, sbyte v1, sbyte v2) {
		sbyte state = InterseccionCirculo(geo, pb, pe, Math.Abs(r), center, p1, p2, false, v2);
		if (state == 0) {
			return 0;
		} else {
			// With two hits, p2 is dropped first if it sits within 0.001 of an excluded arc end.
			if (state == 2) {
				if (v1 == 2 | v1 == 0) {
					if (*p2 + 0.001 > *ps & *p2 - 0.001 < *ps & *(p2 + 1) + 0.001 > *(ps + 1) & *(p2 + 1) - 0.001 < *(ps + 1)) {
						state = 1;
					}
				}
				if (v1 == 3 | v1 == 0) {
					if (*p2 + 0.001 > *pa & *p2 - 0.001 < *pa & *(p2 + 1) + 0.001 > *(pa + 1) & *(p2 + 1) - 0.001 < *(pa + 1)) {
						state = 1;
					}
				}
			}
			// If p1 sits on an excluded arc end, p2 takes its place. When p2 is already gone
			// (state 1), nothing remains and the result is 0.
			if (v1 == 2 | v1 == 0) {
				if (*p1 + 0.001 > *ps & *p1 - 0.001 < *ps & *(p1 + 1) + 0.001 > *(ps + 1) & *(p1 + 1) - 0.001 < *(ps + 1)) {
					if (state == 1) {
						return 0;
					} else {
						*p1 = *p2;
						*(p1 + 1) = *(p2 + 1);
						*(p1 + 2) = *(p2 + 2);
						state = 1;
					}
				}
			}
			if (v1 == 3 | v1 == 0) {
				if (*p1 + 0.001 > *pa & *p1 - 0.001 < *pa & *(p1 + 1) + 0.001 > *(pa + 1) & *(p1 + 1) - 0.001 < *(pa + 1)) {
					if (state == 1) {
						return 0;
					} else {
						*p1 = *p2;
						*(p1 + 1) = *(p2 + 1);
						*(p1 + 2) = *(p2 + 2);
						state = 1;
					}
				}
			}
			// A point whose DistanciaRecta value from chord ps-pa exceeds 0.001 in magnitude and
			// has the same sign as r lies off the arc. In that case p1 is replaced by p2 and
			// rechecked.
			double aux = DistanciaRecta(geo, ps, pa, *p1, *(p1 + 1));
			if (Math.Abs(aux) > 0.001) {
				if (r < 0 & aux < 0 | r > 0 & aux > 0) {
					if (state == 1) {
						return 0;
					} else {
						*p1 = *p2;
						*(p1 + 1) = *(p2 + 1);
						*(p1 + 2) = *(p2 + 2);
						state = 1;
						aux = DistanciaRecta(geo, ps, pa, *p1, *(p1 + 1));
						if (Math.Abs(aux) > 0.001) {
							if (r < 0 & aux < 0 | r > 0 & aux > 0) {
								return 0;
							}
						}
						return state;
					}
				}
			}
			// p1 is valid here, so only p2 still needs the side test when two points remain.
			if (state == 1) {
				return state;
			} else {
				aux = DistanciaRecta(geo, ps, pa, *p2, *(p2 + 1));
				if (Math.Abs(aux) > 0.001) {
					if (r < 0 & aux < 0 | r > 0 & aux > 0) {
						state = 1;
					}
				}
				return state;
			}
		}
	}

	/// <summary>
	/// Counts crossings of the vertical line through p with polygon edges above and below p, and
	/// returns true when either count is odd. g holds size vertices, each size2 bytes apart and
	/// starting with x and y doubles; the last edge closes back to the first vertex.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool PuntoEnPoligono(CGeometria* geo, double* p, sbyte* g, int size, int size2) {
		VerticePoligono* aux;
		VerticePoligono* aux2;
		double aux3;
		short below = 0, aboveVertices = 0, above = 0, belowVertices = 0;
		for (int index = 1; index <= size; index++) {
			aux = (VerticePoligono*) (g + size2 * (index - 1));
			if (index == size) {
				aux2 = (VerticePoligono*) g;
			} else {
				aux2 = (VerticePoligono*) (g + size2 * index);
			}
			double* start = (double*) aux;
			double* end = (double*) aux2;
			double baseseg = *(end + 1) - *(start + 1);
			double normalseg = *start - *end;
			double detseg = -*start * (*(end + 1) - *(start + 1)) + *(start + 1) * (*end - *start);
			// A vertical edge (equal x) gets height 0, which can count as a crossing only when p.x
			// equals that edge's x.
			if (normalseg != 0) {
				aux3 = (-baseseg * *p - detseg) / normalseg;
			} else {
				aux3 = (double) 0;
			}
			// When p.x lies within the edge's x range, aux3 is the edge's y at p.x. The crossing
			// counts as above when aux3 >= p.y and below when aux3 <= p.y, so a point on the edge
			// counts both ways.
			if (*p >= *start & *p <= *end & aux3 >= *(p + 1) | *p >= *end & *p <= *start & aux3 >= *(p + 1)) {
				above += 1;
				if (*p == *start & aux3 == *(start + 1) | *p == *end & aux3 == *(end + 1)) {
					aboveVertices += 1;
				}
			}
			if (*p >= *start & *p <= *end & aux3 <= *(p + 1) | *p >= *end & *p <= *start & aux3 <= *(p + 1)) {
				below += 1;
				if (*p == *start & aux3 == *(start + 1) | *p == *end & aux3 == *(end + 1)) {
					belowVertices += 1;
				}
			}
		}
		if (above == 0 | below == 0) {
			return false;
		} else {
			// A crossing exactly at a vertex is counted by both edges that share it, so half of
			// those hits are removed using integer division.
			above = (short) (above - aboveVertices / 2);
			below = (short) (below - belowVertices / 2);
			// Example: square (0,0),(2,0),(2,2),(0,2) with p (1,1) gives one crossing above and
			// one below, so the first parity test returns true.
			if (above / 2 * 2 != above) {
				return true;
			} else if (below / 2 * 2 != below) {
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// Places into c1 the centre of a curve of signed radius r that starts at ca with azimuth aux.
	/// The centre is |r| away, a quarter turn (100) right for positive r and left for negative r.
	/// Returns 5100, or -5001 for r zero.
	/// </summary>
	internal static unsafe short CentroCurva(CGeometria* geo, double r, double* ca, double aux, double* c1) {
		if (r == 0) {
			return -5001;
		} else {
			double aux1;
			// Example: aux 30 with negative r gives -70, which wraps to 330. aux 350 with positive
			// r gives 450, which wraps to 50.
			if (r < 0) {
				aux1 = aux - 100;
				if (aux1 < 0) {
					aux1 = 400 + aux1;
				}
				r = r * -1;
			} else {
				aux1 = aux + 100;
				if (aux1 >= 400) {
					aux1 = aux1 - 400;
				}
			}
			Radiar(geo, c1, ca, r, aux1);
			return 5100;
		}
	}

	/// <summary>
	/// Places into c3 the centre of an arc of signed radius r through c1 and c2. It returns -5001
	/// for zero r or end points closer than 0.001, and 5100 otherwise.
	/// </summary>
	internal static unsafe short CentroArco(CGeometria* geo, double r, double r2, double* c1, double* c2, double* c3) {
		if (r == 0) {
			return -5001;
		} else {
			double aux0, aux1 = r, aux2 = r2;
			if (r < 0) {
				aux1 = aux1 * -1;
			}
			if (r2 < 0) {
				aux2 = aux2 * -1;
			}
			double aux3 = Distancia(geo, c1, c2);
			double aux;
			if (aux3 < 0.001) {
				return -5001;
			} else {
				// Converts the angle between chord and radius at c1, acos(chord/(2|r|)), from
				// radians to units of 200 per pi, since Math.Acos(0)*2 is pi. Example: chord 10
				// with |r| 10 gives about 66.67. A chord longer than 2|r| makes Math.Acos return
				// NaN.
				aux = Math.Acos(aux3 / (2 * aux1)) * 200 / (Math.Acos((double) 0) * 2);
				// When |r2|/|r| exceeds pi, the centre goes to the other side of the chord, so the
				// sign of the offset flips relative to the sign of r.
				if (aux2 / aux1 > Math.Acos((double) 0) * 2) {
					if (r > 0) {
						aux0 = Acimut(geo, c1, c2) - aux;
					} else {
						aux0 = Acimut(geo, c1, c2) + aux;
					}
				} else {
					if (r > 0) {
						aux0 = Acimut(geo, c1, c2) + aux;
					} else {
						aux0 = Acimut(geo, c1, c2) - aux;
					}
				}
				// One wrap each way brings the azimuth into [0, 400).
				if (aux0 < 0) {
					aux0 = 400 + aux0;
				}
				if (aux0 >= 400) {
					aux0 = aux0 - 400;
				}
				Radiar(geo, c3, c1, aux1, aux0);
				return 5100;
			}
		}
	}

	/// <summary>
	/// Writes to angle the azimuth from c1 to c2 turned a quarter turn (100) toward the sign of r,
	/// wrapped into [0, 400). Returns 5100, or -5001 for r zero.
	/// </summary>
	internal static unsafe short AcimutTangente(CGeometria* geo, double* c1, double r, double* c2, double* angle) {
		if (r == 0) {
			return -5001;
		} else {
			double aux0;
			if (r > 0) {
				aux0 = 100;
			} else {
				aux0 = -100;
			}
			*angle = Acimut(geo, c1, c2) + aux0;
			if (*angle < 0) {
				*angle = *angle + 400;
			}
			if (*angle >= 400) {
				*angle = *angle - 400;
			}
			return 5100;
		}
	}
}
